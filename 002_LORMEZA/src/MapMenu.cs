/*
 * A SubMenu with no members of its own, using only the inherited Show and Hide.
 */
using DG.Tweening;
using UnityEngine;


public class MapMenu : SubMenu
{

    
}
