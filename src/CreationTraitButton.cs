/*
 * Shows one rune on the creation screen: hovering fills the panel named "TraitDescriptionPanel"
 * with the rune's full text, and clicking passes the button's object name to RuneButton on the
 * CharacterCreation found on "Charcter platform". Every frame it recolours the button from that
 * component's state. The object name must equal the rune's key in TraitManager.Runes, because it
 * serves as both the label and the lookup name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TraitManager;

public class CreationTraitButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Rune runeData;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Alpha 1 shows the panel; on exit, alpha 0 and empty text hide it again.
        GameObject.Find("TraitDescriptionPanel").GetComponent<Image>().color = new Color(1, 1, 1, 1);
        GameObject.Find("TraitDescriptionPanel").transform.GetChild(0).GetComponent<Text>().text = runeData.ToFullString();
    }



    public void OnPointerExit(PointerEventData eventData)
    {
        GameObject.Find("TraitDescriptionPanel").GetComponent<Image>().color = new Color(1, 1, 1, 0);
        GameObject.Find("TraitDescriptionPanel").transform.GetChild(0).GetComponent<Text>().text = "";
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(onClicked);
    }

    public void updateData()
    {
        // Child 0 shows the rune name and child 1 its cost, so the prefab needs them in that
        // order.
        transform.GetChild(0).GetComponent<Text>().text = transform.name;
        transform.GetChild(1).GetComponent<Text>().text = runeData.CreationCost.ToString();
    }

    public void onClicked()
    {
        GameObject.Find("Charcter platform").GetComponent<CharacterCreation>().RuneButton(transform.name);
    }

    private void Update()
    {
        // Applied runes turn green; the others are white and clickable when allowed accepts them,
        // or red and disabled when it does not.
        if (GameObject.Find("Charcter platform").GetComponent<CharacterCreation>().runesApplied.Contains(transform.name))
        {

            GetComponent<Image>().color = Color.green;
        }
        else
        {
            if (GameObject.Find("Charcter platform").GetComponent<CharacterCreation>().allowed(runeData))
            {
                GetComponent<Button>().interactable = true;
                GetComponent<Image>().color = Color.white;
            }
            else
            {
                GameObject.Find("Charcter platform").GetComponent<CharacterCreation>().runesApplied.Remove(transform.name);

                GetComponent<Button>().interactable = false;
                GetComponent<Image>().color = Color.red;
            }
        }
    }
}
