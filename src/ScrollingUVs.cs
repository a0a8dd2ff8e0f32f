using UnityEngine;
using Input = UnityEngine.Input;

public class ScrollingUVs : MonoBehaviour
{
	/// <summary>
	/// The named texture we will alter.  Specify the same name used by the shader.</summary>
	public string textureName = "_MainTex";

	/// <summary>
	/// The x,y velocity to be applied to the texture.  This represents a scroll of
	/// x units across and y units up per second.</summary>
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );

	/// <summary>
	/// A UV offset applied to the texture we are altering.</summary>
	Vector2 uvOffset = Vector2.zero;
	public int materialIndex;

	void LateUpdate() 
	{
        // The offset grows without bound and is never wrapped.
        uvOffset += ( uvAnimationRate * Time.deltaTime );
		if( GetComponent<Renderer>().enabled )
		{
			// Renderer.materials returns instanced copies, so this drives a per-object material;
			// materialIndex must be within range.
			GetComponent<Renderer>().materials[materialIndex].SetTextureOffset( textureName, uvOffset );
		}
	}
}
