/*
 * Asset describing one letter: its damage type, whether it passes through walls, and its
 * description.
 */
using UnityEngine;
using LORMEZA;

[CreateAssetMenu(fileName = "LetterDescription", menuName = "Scriptable Objects/LetterDescription")]
public class LetterDescription : ScriptableObject
{
    public char letter;
    public DamageType damageType;
    public bool canPassThroughWalls;
    [TextArea]
    public string description;
}
