/*
 * Keeps one parameterless Block-building delegate per resource-type string, so callers register a
 * delegate and later ask for a new Block by type.
 */
using System.Collections;

public class BlockFactory
{
    private Hashtable _createFuncs = new Hashtable();

    public Block createBlock(string resourceType) 
    {
        // An unregistered type gives null rather than an exception.
        if (!_createFuncs.ContainsKey(resourceType))
        {
            return null;
        }

        object func = _createFuncs[resourceType];
        CreateBlockDelegate del = func as CreateBlockDelegate;

        // A null delegate passed to registerFunc also ends here and returns null.
        if (del == null)
        {
            return null;
        }

        return del();
    }

    public void registerFunc(string resourceType, CreateBlockDelegate func)
    {
        // Registering a type again replaces its delegate, so the last registration wins.
        if (!_createFuncs.ContainsKey(resourceType))
        {
            _createFuncs.Add(resourceType, func);
        }
        else
        {
            _createFuncs[resourceType] = func;
        }
    }

    public delegate Block CreateBlockDelegate();
}
