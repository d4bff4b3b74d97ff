/*
 * Wraps Collection<T> so that each change made through the overridden protected hooks is announced
 * twice. CollectionChanging is raised before the underlying list is touched, and CollectionChanged
 * is raised after. Both events receive the same NotifyCollectionChangedEventArgs instance.
 * ResetItems replaces the whole contents while bypassing the per-item overrides, so listeners see
 * one Reset pair instead of one Add pair per item.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using SmartAssembly.Attributes;

namespace C1.WPF.Core
{
    [DoNotObfuscateType]
    internal class C1ObservableCollection<T> : Collection<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Raised before the list changes, so handlers still see the old contents together with the
        /// args that CollectionChanged will receive afterwards.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanging;
        private void OnCollectionChanging(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanging != null)
                CollectionChanging(this, e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, e);
        }

        /// <summary>
        /// Clears and refills through the base methods, so no Add events fire per item. newItems is
        /// enumerated once and each item is appended at Count, which keeps the source order.
        /// </summary>
        public void ResetItems(IEnumerable<T> newItems)
        {
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanging(args);

            base.ClearItems();

            foreach (T item in newItems)
                base.InsertItem(Count, item);

            OnCollectionChanged(args);
        }

        #region protected member

        protected override void ClearItems()
        {
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanging(args);

            base.ClearItems();

            OnCollectionChanged(args);
        }

        protected override void InsertItem(int index, T item)
        {
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);
            OnCollectionChanging(args);

            base.InsertItem(index, item);

            OnCollectionChanged(args);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal because, after base.RemoveItem, the index may hold a
            // different item or be out of range.
            T item = base[index];
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index);
            OnCollectionChanging(args);

            base.RemoveItem(index);

            OnCollectionChanged(args);
        }

        protected override void SetItem(int index, T item)
        {
            T oldItem = base[index];
            // Replace args take the new item first and the old item second, both at the same
            // index.
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index);
            OnCollectionChanging(args);
            
            base.SetItem(index, item);

            OnCollectionChanged(args);
        }

        #endregion

    }
}
