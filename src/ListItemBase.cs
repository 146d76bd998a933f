/*
 * Holds an integer item ID, default 0, behind a read-write property.
 */
using UnityEngine;

public class ListItemBase : MonoBehaviour
{
    protected int _itemID = 0;
    public int itemID
    {
        set { _itemID = value; }
        get { return _itemID; }
    }
}
