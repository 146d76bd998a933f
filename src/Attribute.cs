/*
 * Defines two Unity property attributes that only store their constructor arguments and expose
 * them through read-only properties for editor drawing code to read. EnumFlagsAttribute carries a
 * toggle style name and an ignore mask that defaults to 0, and ReorderableListAttribute carries a
 * property name and a header name.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum)]
public class EnumFlagsAttribute : PropertyAttribute {
    private int _ignoreMask;
    private string _toggleStyle = string.Empty;

    /// <summary>
    /// Both arguments are stored as given, so passing null for the style replaces the empty-string
    /// default.
    /// </summary>
    public EnumFlagsAttribute(string toggleStyle, int ignoreMask = 0) {
        _toggleStyle = toggleStyle;
        _ignoreMask = ignoreMask;
    }

    public string toggleStyle {
        get {
            return _toggleStyle;
        }
    }

    public int ignoreMask {
        get {
            return _ignoreMask;
        }
    }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Struct | AttributeTargets.Class)]
public class ReorderableListAttribute : PropertyAttribute {
    private string _propertyName;
    private string _headerName;

    public ReorderableListAttribute(string propertyName, string headerName) {
        _propertyName = propertyName;
        _headerName = headerName;
    }

    public string propertyName {
        get {
            return _propertyName;
        }
    }

    public string headerName {
        get {
            return _headerName;
        }
    }
}
