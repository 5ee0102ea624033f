/*
 * Wraps a sequence of T in AdvancedRow<T> objects and exposes them to data binding as an
 * IBindingList and ITypedList. Rows live in the data list, and the index dictionary maps each row
 * to its position. Every add, insert and removal keeps the two in step and raises ListChanged with
 * the affected position. Columns come from props: one descriptor per public property of T, built
 * in the constructor through CreateDescriptor, plus any computed fields added later. A write
 * through a writable descriptor raises its PropertyChanged, which AddDescriptor routes to
 * NotifyPropertyChanged so bound controls repaint that row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TransferLibrary
{

    /// <summary>
    /// A list of data that provides access to stuff about the list and data 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AdvancedList<T> : IBindingList, IList, ICollection, IList<AdvancedRow<T>>, ICollection<AdvancedRow<T>>, IEnumerable<AdvancedRow<T>>, IEnumerable, ITypedList
    {
        #region a bunch fo crud to implement inotifylist

        /// <summary>
        /// Arguments for ItemAdding and ItemRemoving. Cancel is read only by Remove, where setting
        /// it true stops the removal.
        /// </summary>
        public class ItemEventArgs : EventArgs
        {
            public bool Cancel;
            public AdvancedRow<T> Item { get; set; }
        }

        /// <summary>
        /// Arguments for ItemAdded and ItemRemoved, raised after the change has been made to both
        /// stores.
        /// </summary>
        public class ItemDoneEventArgs : EventArgs
        {
            public ItemDoneEventArgs(AdvancedRow<T> item) { Item = item; }
            public AdvancedRow<T> Item { get; private set; }
        }

        public event ListChangedEventHandler ListChanged;

        public event EventHandler<ItemEventArgs> ItemAdding;
        public event EventHandler<ItemDoneEventArgs> ItemAdded;
        public event EventHandler<ItemEventArgs> ItemRemoving;
        public event EventHandler<ItemDoneEventArgs> ItemRemoved;

        #endregion
        #region storage fields

        /// <summary>
        /// Allow users to manually edit new rows
        /// </summary>
        public bool EnableNewRow { get; set; }
        /// <summary>
        /// EnableEditRow and EnableDeleteRow back AllowEdit and AllowRemove, as EnableNewRow backs
        /// AllowNew. The constructor sets all three true.
        /// </summary>
        public bool EnableEditRow { get; set; }
        public bool EnableDeleteRow { get; set; }

        /// <summary>
        /// A delegate that creates a string for ToString()
        /// </summary>
        public Func<AdvancedList<T>, string> ToStringFunc { get; set; }

        /// <summary>
        /// Rows in display order. A row at position i here must have index[row] == i, which each
        /// add, insert and remove restores.
        /// </summary>
        private List<AdvancedRow<T>> data;
        /// <summary>
        /// Reverse lookup from row to position, so IndexOf, Remove and NotifyPropertyChanged avoid
        /// scanning the list.
        /// </summary>
        private Dictionary<AdvancedRow<T>, int> index;
        /// <summary>
        /// Factory that AddNew uses to make the T behind a row the user starts adding.
        /// </summary>
        private readonly Func<T> createItem;
        /// <summary>
        /// Column descriptors handed out by GetItemProperties, in the order they were added.
        /// </summary>
        private readonly List<PropertyDescriptor> props;

        /// <summary>
        /// Dunno why anyone would want this
        /// </summary>
        public override string ToString()
        {
            // With no ToStringFunc the text is the row count, e.g. "3" for three rows.
            if (ToStringFunc == null) return Count.ToString();
            return ToStringFunc(this);
        }

        private object syncRoot = new object();
        #endregion
        #region Ctor and properties

        /// <summary>
        /// Data is loaded before props exists, and the descriptors are then built through the
        /// virtual CreateDescriptor, so an override runs before any derived constructor body. A
        /// null data sequence gives an empty list.
        /// </summary>
        public AdvancedList(IEnumerable<T> data, Func<T> createItem)
        {
            this.createItem = createItem;
            LoadData(data);
            props = new List<PropertyDescriptor>();

            var properties = typeof(T).GetProperties();
            foreach (var prop in properties)
            {
                AddDescriptor(CreateDescriptor(prop));
            }

            EnableDeleteRow = true;
            EnableEditRow = true;
            EnableNewRow = true;
        }

        /// <summary>
        /// Builds a new List on every read, holding each row's Component in row order. Adding to or
        /// removing from that list does not change this one.
        /// </summary>
        public List<T> Values
        {
            get 
            {
                var list = new List<T>();
                foreach (var i in data) list.Add(i.Component);
                return list;
            }
        }

        #endregion
        #region Properties (computed fields, etc)


        /// <summary>
        /// Add a computed field to this list.
        /// </summary>
        public void AddComputedField<TResult>(string name, Func<T, TResult> formula)
        {
            // The descriptor goes straight into props rather than through AddDescriptor, so no
            // PropertyDescriptorAdded notice is raised. Being read-only, it would get no change
            // subscription anyway.
            props.Add(new ComputingDescriptor<TResult>(name, formula));
        }
        /// <summary>
        /// Add a computed field to this list.
        /// </summary>
        public void AddComputedField<TResult>(string name, Func<T, TResult> formula, Action<T, TResult> setter)
        {
            // With a non-null setter the descriptor is writable, so AddDescriptor subscribes to it
            // and writes through the setter repaint the row.
            AddDescriptor(new ComputingDescriptor<TResult>(name, formula, setter));
        }

        /// <summary>
        /// Called when the underlying data has potentially changed
        /// </summary>
        /// <param name="row"></param>
        public void NotifyPropertyChanged(AdvancedRow<T> row)
        {
            // A row that was never added or was removed (while it was being refreshed) has
            // nothing to repaint.
            int rowIndex;
            if (index.TryGetValue(row, out rowIndex))
                ListChanged.Try(l => l(this, new ListChangedEventArgs(ListChangedType.ItemChanged, rowIndex)));

        }

        public PropertyDescriptor GetDescriptor(string propName)
        {
            // Matches the name with ordinal, case-sensitive string equality and returns the first
            // descriptor found, or null if none matches.
            return props.FirstOrDefault(p => p.Name == propName);
        }

        protected void AddDescriptor(DescriptorBase desc)
        {
            props.Add(desc);
            // Only writable descriptors are wired to NotifyPropertyChanged. The handler casts
            // e.Component to AdvancedRow<T>, which holds for the args that both SetValue methods
            // build from the row they are given.
            if (!desc.IsReadOnly) desc.PropertyChanged += (s, e) => NotifyPropertyChanged((AdvancedRow<T>)e.Component);
            // The new descriptor's position is props.Count - 1, e.g. 2 when it is the third
            // column.
            ListChanged.Try(e => e(this, new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, props.Count - 1)));
        }

        #endregion
        #region IEnumerable 

        public IEnumerator<AdvancedRow<T>> GetEnumerator()
        {
            // Enumerates the live list, so adding or removing rows inside a foreach makes the List
            // enumerator throw.
            return data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #region ICollection

        public void Add(AdvancedRow<T> item)
        {
            var args = new ItemEventArgs { Item = item };
            ItemAdding.Try(e => e(this, args));

            // A row still marked new whose edit is cancelled is dropped through RemoveInner, which
            // raises no ItemRemoving or ItemRemoved.
            item.EditCancelled += delegate(object s, AdvancedRow<T>.RowEventArgs e) { if (e.Row.IsNew) { RemoveInner(e.Row); } };
            AddNewInner(item);

            // ItemAdded reports args.Item, which an ItemAdding handler can reassign. The row
            // stored is the item passed in.
            ItemAdded.Try(e => e(this, new ItemDoneEventArgs(args.Item)));
        }

        public int Add(object value)
        {
            // The value must be a T or the cast throws. It is wrapped as a new row, so a cancelled
            // first edit removes it again.
            var row = new AdvancedRow<T>((T)value, true);
            Add(row);
            // The position comes from a linear IndexOf scan of data rather than from the index
            // dictionary.
            return data.IndexOf(row);
        }

        public bool Contains(object value)
        {
            foreach (var i in this)
            {
                // Compares by reference against each row, so passing a T rather than its
                // AdvancedRow<T> returns false.
                if (i == value) return true;
            }
            return false;
        }

        public void Clear()
        {
            data.Clear();
            index.Clear();
            // Empties both stores together without ItemRemoving or ItemRemoved events. Bound
            // controls rebuild from the Reset notice.
            ListChanged.Try(l => l(this, new ListChangedEventArgs(ListChangedType.Reset, 0)));
        }
        int IList.IndexOf(object value)
        {
            throw new NotImplementedException();
        }

        public int IndexOf(T value)
        {
            // Matches on the wrapped value with Equals and returns the first hit, or -1 when no
            // row holds an equal value.
            return data.FindIndex(r => r.Component.Equals(value));
        }

        void IList.Insert(int index, object value)
        {
            throw new NotImplementedException();
        }

        public void Remove(object value)
        {
            Remove((AdvancedRow<T>)value);
        }

        public bool Contains(AdvancedRow<T> item)
        {
            return data.Contains(item);
        }

        public void CopyTo(AdvancedRow<T>[] array, int arrayIndex)
        {
            data.CopyTo(array, arrayIndex);
        }

        public void RemoveInner(AdvancedRow<T> item)
        {
            // The dictionary indexer throws KeyNotFoundException for a row not in the list.
            var itemIndex = index[item];

            // delete the item
            data.RemoveAt(itemIndex);
            // Rows after the removed one shift down by one. With A, B, C at 0, 1, 2, removing B
            // leaves C renumbered from 2 to 1 by the loop below.
            index.Remove(item);

            // update everything else
            for (int i = itemIndex; i < data.Count; i++) index[data[i]] = i;

            ListChanged.Try(l => l(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, itemIndex)));
        }

        public bool Remove(AdvancedRow<T> item)
        {
            // A row not in the list is reported as not removed, and no event is raised.
            if (!index.ContainsKey(item)) return false;

            var args = new ItemEventArgs { Item = item };
            // Any exception from an ItemRemoving handler or from RemoveInner is swallowed and
            // reported as false. A handler that sets Cancel also yields false.
            try
            {
                ItemRemoving.Try(e => e(this, args));
                if (args.Cancel) return false;
                RemoveInner(item);
            }
            catch { return false; }

            // Raised only once the row has left both stores.
            ItemRemoved.Try(e => e(this, new ItemDoneEventArgs(args.Item)));
            return true;
        }

        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < data.Count; i++)
            {
                // Writes row i to array position index + i, so the array must have room for Count
                // items from that offset.
                array.SetValue(data[i], i + index);
            }
        }

        public int Count
        {
            get { return data.Count; }
        }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        bool ICollection.IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        } 
        #endregion
        #region IList

        public int IndexOf(AdvancedRow<T> item)
        {
            // Constant-time lookup from the cached position; -1 for a row not in this list.
            int i;
            return index.TryGetValue(item, out i) ? i : -1;
        }

        public void Insert(int i, AdvancedRow<T> item)
        {
            // Unlike Add, this raises no ItemAdding or ItemAdded event; bound controls hear of the
            // new row through ListChanged, and a new row whose edit is cancelled is removed as in Add.
            item.EditCancelled += delegate(object s, AdvancedRow<T>.RowEventArgs e) { if (e.Row.IsNew) { RemoveInner(e.Row); } };
            data.Insert(i, item);
            // The dictionary is copied to a list first, so entries can be updated without changing
            // it while it is enumerated. Every row at or after i moves up one: with A, B at 0, 1,
            // inserting X at 1 moves B to 2 and places X at 1.
            var indexPairs = index.ToList();
            foreach (var p in indexPairs)
            {
                if (p.Value >= i) index[p.Key] = p.Value + 1;
            }
            index[item] = i;
            ListChanged.Try(l => l(this, new ListChangedEventArgs(ListChangedType.ItemAdded, i)));
        }

        public void RemoveAt(int index)
        {
            // Goes through Remove, so ItemRemoving can cancel it. The bool result is dropped, so a
            // cancelled or failed removal leaves the row in place without notice. An out-of-range
            // position throws from the indexer.
            Remove(this[index]);
        }

        object IList.this[int i]
        {
            get { return data[i]; }
            set { throw new NotImplementedException(); }
        }

        public AdvancedRow<T> this[int i]
        {
            get { return data[i]; }
            // The replaced row leaves the position dictionary and the new row takes its position.
            set { index.Remove(data[i]); data[i] = value; index[value] = i; }
        } 

        #endregion
        #region IBindingList

        /// <summary>
        /// Adds a new row to the collection
        /// </summary>
        /// <returns></returns>
        public object AddNew()
        {
            // createItem supplies the T. The row is marked new, so cancelling its first edit
            // removes it through the EditCancelled handler attached in Add.
            var row = new AdvancedRow<T>(createItem(), true);
            Add(row);
            // The row is returned so the binding source can begin editing it.
            return row;
        }
        public void AddNewInner(AdvancedRow<T> item)
        {
            data.Add(item);
            var i = data.Count - 1;
            // Dictionary.Add throws ArgumentException for a row already in the list.
            index.Add(item, i);
            ListChanged.Try(l => l(this, new ListChangedEventArgs(ListChangedType.ItemAdded, i)));
        }

        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotImplementedException();
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotImplementedException();
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        void IBindingList.RemoveSort()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The Allow flags read the Enable properties on each call, so a change takes effect at the
        /// binding's next check.
        /// </summary>
        public bool AllowNew { get { return EnableNewRow; } }
        public bool AllowEdit { get { return EnableEditRow; } }
        public bool AllowRemove { get { return EnableDeleteRow; } }
        public bool SupportsChangeNotification { get { return true; } }
        /// <summary>
        /// Reporting no searching or sorting tells binding consumers not to call the sort and find
        /// members, which all throw NotImplementedException here.
        /// </summary>
        public bool SupportsSearching { get { return false; } }
        public bool SupportsSorting { get { return false; } }

        bool IBindingList.IsSorted
        {
            get { throw new NotImplementedException(); }
        }
        PropertyDescriptor IBindingList.SortProperty
        {
            get { throw new NotImplementedException(); }
        }

        ListSortDirection IBindingList.SortDirection
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
        #region ITypedList

        /// <summary>
        /// Fires a ListChanged event with the listchangetype of Changed on a row given.
        /// </summary>
        public void Refresh(AdvancedRow<T> row)
        {
            // A row not in the list gives -1, which is passed on unchanged as the changed
            // position.
            Refresh(IndexOf(row));
        }
        public void Refresh(int rowIndex)
        {
            ListChanged.Try(l => l(this, new ListChangedEventArgs(ListChangedType.ItemChanged, rowIndex)));
        }

        protected void LoadData(IEnumerable<T> newData)
        {
            // Both stores are rebuilt from scratch, and each incoming T is wrapped as an existing
            // row, not a new one.
            index = new Dictionary<AdvancedRow<T>, int>();
            data = newData == null
                       ? new List<AdvancedRow<T>>()
                       : newData.Select(i => new AdvancedRow<T>(i, false)).ToList();
            // Each row is keyed to its position in the new list, e.g. the third value gets 2.
            data.ForEachIndex((i, o) => index.Add(o, i));
        }

        public void ReplaceData(IEnumerable<T> newData)
        {
            LoadData(newData);

            // Reset tells bound controls to reread every row after the swap.
            ListChanged.Try(l => l(this, new ListChangedEventArgs(ListChangedType.Reset, 0)));
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            // listAccessors is ignored and the name is always empty.
            return String.Empty;
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // listAccessors is ignored. Copying props to an array means later AddComputedField
            // calls do not change a collection already returned.
            return new PropertyDescriptorCollection(props.ToArray());
        }

        #endregion
        #region Descriptors and descriptor helpers
        /// <summary>
        /// Hook for derived lists to return another Descriptor subclass for each property of T. It
        /// runs from the constructor.
        /// </summary>
        protected virtual Descriptor CreateDescriptor(PropertyInfo prop)
        {
            return new Descriptor(prop);
        }

        /// <summary>
        /// Implements that base descriptor things you can't inherit separately (???)
        /// </summary>
        public abstract class DescriptorBase : PropertyDescriptor
        {
            protected DescriptorBase(string name, Attribute[] attrs) : base(name, attrs) { }

            /// <summary>
            /// AddDescriptor listens to PropertyChanged. The subclasses' SetValue methods raise
            /// PropertyChanging before each write and PropertyChanged after it.
            /// </summary>
            public event EventHandler<PropertyChangeArgs> PropertyChanged;
            public event EventHandler<PropertyChangeArgs> PropertyChanging;

            protected void OnPropertyChanging(PropertyChangeArgs args)
            {
                PropertyChanging.Try(p => p(this, args));
            }
            protected void OnPropertyChanged(PropertyChangeArgs args)
            {
                PropertyChanged.Try(p => p(this, args));
            }
        }

        /// <summary>
        /// Column whose value Formula computes from the row's T. It is writable only when a Setter
        /// is given.
        /// </summary>
        public class ComputingDescriptor<TValue> : DescriptorBase
        {
            public readonly Func<T, TValue> Formula;
            public readonly Action<T, TValue> Setter;

            public ComputingDescriptor(string name, Func<T, TValue> formula) : this(name, formula, null) { }
            public ComputingDescriptor(string name, Func<T, TValue> formula, Action<T, TValue> setter)
                : base(name, null)
            {
                Formula = formula;
                Setter = setter;
            }

            /// <summary>
            /// Reset is allowed exactly when the column is writable.
            /// </summary>
            public override bool CanResetValue(object component) { return Setter != null; }
            public override Type ComponentType { get { return typeof(T); } }
            public override object GetValue(object component)
            {
                var implementingInstance = ((AdvancedRow<T>)component).Component;
                return Formula(implementingInstance);
            }
            public override bool IsReadOnly { get { return Setter == null; } }
            public override Type PropertyType { get { return typeof(TValue); } }
            public override void ResetValue(object component)
            {
                if (Setter == null) throw new NotImplementedException();
                // set the value to its default value (default(TValue))
                SetValue(component, default(TValue));
            }
            public override void SetValue(object component, object value)
            {
                if (Setter == null) throw new NotImplementedException();
                // A computed column has no PropertyInfo, so the args carry null in its place.
                var args = new PropertyChangeArgs(component, null);
                OnPropertyChanging(args);
                // The cast unboxes value to TValue, so a boxed value of another type, such as an
                // int for a long column, throws InvalidCastException. Unlike Descriptor, this
                // raises no row-level InvokePropertyChanged.
                Setter(((AdvancedRow<T>)component).Component, (TValue)value);
                OnPropertyChanged(args);
            }
            public override bool ShouldSerializeValue(object component) { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Column backed by one public property of T, read and written by reflection on the row's
        /// Component.
        /// </summary>
        public class Descriptor : DescriptorBase
        {
            private readonly PropertyInfo propertyInfo;
            /// <summary>
            /// Takes the property's attributes, inherited ones included, so binding sees them on
            /// the column.
            /// </summary>
            public Descriptor(PropertyInfo prop)
                : base(prop.Name, prop.GetCustomAttributes(true).OfType<Attribute>().ToArray())
            {
                propertyInfo = prop;
            }
            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component)
            {
                return propertyInfo.GetValue(((AdvancedRow<T>)component).Component, null);
            }
            public override void ResetValue(object component) { throw new NotSupportedException(); }
            public override void SetValue(object component, object value)
            {
                var args = new PropertyChangeArgs(component, propertyInfo);
                OnPropertyChanging(args);
                var row = ((AdvancedRow<T>)component);
                propertyInfo.SetValue(row.Component, value, null);
                // The row's own change notice follows the stored value and comes before
                // OnPropertyChanged, which leads through AddDescriptor's handler to a ListChanged
                // ItemChanged for the row.
                row.InvokePropertyChanged(new PropertyChangedEventArgs(propertyInfo.Name));
                OnPropertyChanged(args);
            }
            public override bool ShouldSerializeValue(object component) { throw new NotImplementedException(); }
            public override Type ComponentType { get { return typeof(T); } }
            /// <summary>
            /// A property without a setter gives a read-only column, which AddDescriptor does not
            /// subscribe to.
            /// </summary>
            public override bool IsReadOnly { get { return !propertyInfo.CanWrite; } }
            public override Type PropertyType { get { return propertyInfo.PropertyType; } }
        }
        #endregion
    }
}
