/*
 * Keeps one cached view per view type, created on first request, and a registry holding the latest
 * window per window type.
 */
namespace BriteVel.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Windows;
    using BriteVel.Views;

    internal class ViewManagerService
    {
        private readonly ConcurrentDictionary<Type, ActivationViewBase> viewsMap = new ConcurrentDictionary<Type, ActivationViewBase>();
        private readonly ConcurrentDictionary<Type, Window> windowsMap = new ConcurrentDictionary<Type, Window>();

        /// <summary>
        /// Activator.CreateInstance requires T to have a public parameterless constructor and
        /// throws otherwise; later calls for the same type return the cached view.
        /// </summary>
        public T GetView<T>() where T : ActivationViewBase
        {
            if (viewsMap.ContainsKey(typeof(T)))
            {
                return (T)this.viewsMap[typeof(T)];
            }

            var view = (T)Activator.CreateInstance(typeof(T));

            this.viewsMap.TryAdd(typeof(T), view);

            return view;
        }

        /// <summary>
        /// Registering a second window of the same type replaces the earlier one.
        /// </summary>
        public void RegisterWindow<T>(T window) where T : Window
        {
            if (windowsMap.ContainsKey(typeof(T)))
            {
                this.windowsMap.TryRemove(typeof(T), out var removedItem);
            }

            this.windowsMap.TryAdd(typeof(T), window);
        }

        /// <summary>
        /// Returns null when no window of type T has been registered.
        /// </summary>
        public T GetWindow<T>() where T : Window
        {
            if (windowsMap.ContainsKey(typeof(T)))
            {
                return this.windowsMap[typeof(T)] as T;
            }

            return null;
        }
    }
}
