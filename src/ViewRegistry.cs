/*
 * Caches one view control per type, creating it on first request, and holds at most one window per
 * type. Registering a window again replaces the earlier one. GetWindow returns null for a type
 * that was never registered.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;

internal class ViewRegistry
{
    #region Members

    readonly ConcurrentDictionary<Type, ViewControl> _controlPool = 
        new ConcurrentDictionary<Type, ViewControl>();

    readonly ConcurrentDictionary<Type, Window> _windowPool = new ConcurrentDictionary<Type, Window>();

    #endregion

    #region Methods

    public T GetView<T>() where T : ViewControl
    {
        if (_controlPool.ContainsKey(typeof (T)))
            return (T)_controlPool[typeof (T)];

        // T needs a public parameterless constructor. The new instance is stored so that later
        // calls for the same type return this object.
        var view = (T)Activator.CreateInstance(typeof (T));
        _controlPool[typeof (T)] = view;
        return view;
    }

    public void RegisterWindow<T>(T value) where T : Window
    {
        Window removed;
        if (_windowPool.ContainsKey(typeof (T))) _windowPool.TryRemove(typeof (T), out removed);
        _windowPool[typeof (T)] = value;
    }


    public T GetWindow<T>() where T : Window
    {
        return _windowPool.ContainsKey(typeof (T))
            ? _windowPool[typeof (T)] as T
            : null;
    }

    #endregion
}
