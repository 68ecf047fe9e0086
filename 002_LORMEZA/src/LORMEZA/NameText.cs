using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// The floating name over a chara. Each letter A to Z that has a prefab gets a letter object,
    /// a child of this transform, resting in a row; other characters (P has no letter) stay plain
    /// glyphs of the label.
    /// </summary>
    public class NameText : MonoBehaviour
    {
        public Chara chara;
        public TextMeshPro tmPro;
        /// <summary>
        /// One slot per letter, A to Z.
        /// </summary>
        public Letter[] letterPrefabs = new Letter[26];
        public float spacing = 0.5f;

        /// <summary>
        /// The letter object of each character of the name, null for a plain glyph.
        /// </summary>
        [System.NonSerialized] public Letter[] letters = new Letter[0];

        public void SetName(string text, bool withLetters)
        {
            foreach (Letter letter in letters)
            {
                if (letter != null)
                    Destroy(letter.gameObject);
            }
            tmPro.text = text;
            letters = new Letter[text.Length];
            for (int i = 0; withLetters && i < text.Length; i++)
                letters[i] = MakeLetter(i);
        }

        /// <summary>
        /// A fresh letter resting in slot pos, at the scale the letters return to.
        /// </summary>
        public Letter MakeLetter(int pos)
        {
            char c = tmPro.text[pos];
            Letter prefab = c >= 'A' && c <= 'Z' ? letterPrefabs[c - 'A'] : null;
            if (prefab == null)
                return null;
            Letter letter = Instantiate(prefab, transform);
            letter.transform.localPosition = Vector3.right * ((pos - (letters.Length - 1) / 2f) * spacing);
            letter.transform.localScale = transform.localScale * 0.45f;
            return letter;
        }

        /// <summary>
        /// The index of a random letter that is not out, or -1 when there is none.
        /// </summary>
        public int GetRandomAvailableLetter()
        {
            List<int> free = new List<int>();
            for (int i = 0; i < letters.Length; i++)
            {
                if (letters[i] != null && letters[i].owner == null)
                    free.Add(i);
            }
            return free.Count == 0 ? -1 : free[Random.Range(0, free.Count)];
        }
    }
}
