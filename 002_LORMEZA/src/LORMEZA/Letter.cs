/*
 * Base for letter components whose DoActionAsync coroutine receives the NameText and the letter's
 * slot index; subclasses such as LetterA read released, owner and damageType.
 */
using System.Collections;
using System.Collections.Generic;
using LORMEZA;
using UnityEngine;

namespace LORMEZA
{
    public abstract class Letter : MonoBehaviour
    {
        public bool released;
        public bool newKeyEvent;
        public DamageType damageType;
        [System.NonSerialized] public Chara owner;

        public abstract IEnumerator DoActionAsync(NameText nameText, int pos);
    }
}
