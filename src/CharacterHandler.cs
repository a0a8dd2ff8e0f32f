using System;
using UnityEngine;

/// <summary>
/// Holds the record of one character as the lobby lists it and the builder creates it.
/// </summary>
public class CharacterHandler : MonoBehaviour
{
    [Serializable]
    public class CharacterData
    {
        public string Race;
        public string Gender;
        public string Class;
        public string Promotion;
        public string FirstName;
        public string LastName;
        public int level;
    }
}
