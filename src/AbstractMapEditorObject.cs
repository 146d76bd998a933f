/*
 * Base for selectable map editor objects. A subclass calls init to store an index, a position,
 * select/unselect callbacks and a remove callback, and to cache its Collider. After that, select,
 * unselect and remove just forward to those callbacks, with the instance or its index, and do
 * nothing when a callback is missing.
 */
using UnityEngine;

/// <summary>
/// エディタ用オブジェクト抽象クラス
/// </summary>
public abstract class AbstractMapEditorObject : MonoBehaviour
{
    public delegate void OnRemove(int index);
    public delegate void OnSelect(AbstractMapEditorObject instance);
    public delegate void OnUnselect(AbstractMapEditorObject instance);

    /// <summary>
    /// Index reported before init runs, so an uninitialised object returns -1.
    /// </summary>
    public const int INVALID_INDEX = -1;

    public struct SelectEvents
    {
        public OnSelect onSelect;
        public OnUnselect onUnselect;
    }

    private Collider _col = null;

    private OnRemove _onRemove = null;
    
    private SelectEvents _events;
    private int _index = INVALID_INDEX;

    public int index
    {
        get
        {
            return this._index;
        }
    }

    /// <summary>
    /// Ignored when init found no Collider, or before init has run.
    /// </summary>
    public virtual void setColliderActive(bool enable)
    {
        if (this._col == null)
        {
            return;
        }

        this._col.enabled = enable;
    }

    public virtual void select()
    {
        if (this._events.onSelect == null)
        {
            return;
        }
        this._events.onSelect(this);
    }

    public virtual void unselect()
    {
        if (this._events.onUnselect == null)
        {
            return;
        }
        this._events.onUnselect(this);
    }

    public virtual void remove()
    {
        if (this._onRemove == null)
        {
            return;
        }
        // Passes the stored index rather than the instance, so the owner has to find the object by
        // index.
        this._onRemove(this._index);
    }

    protected void init(SelectEvents events, OnRemove onRemove, int index, Vector3 pos)
    {
        this._index = index;
        this.transform.position = pos;
        this._events = events;
        this._onRemove = onRemove;

        this._col = this.GetComponent<Collider>();
    }
}
