using System;
using System.ComponentModel;

namespace TransferLibrary
{
    /// <summary>
    /// AdvancedRow is a row in the <see cref="AdvancedList{T}"/>.
    /// It is always wrapped around a component and then added into the list.
    /// </summary>
    public class AdvancedRow<T> : IEditableObject, IAdvancedRow, INotifyPropertyChanged
    {
        /// <summary>
        /// Arguments of the row event, only contain the sender.
        /// </summary>
        public class RowEventArgs : EventArgs
        {
            public readonly AdvancedRow<T> Row;

            public RowEventArgs(AdvancedRow<T> row)
            {
                Row = row;
            }
        }

        /// <summary>
        /// Triggerd when the edit was cancelled.
        /// </summary>
        public event EventHandler<RowEventArgs> EditCancelled;
        /// <summary>
        /// Triggered once the editing has started.
        /// </summary>
        public event EventHandler<RowEventArgs> EditStarted;
        /// <summary>
        /// Triggered once the editing has happened or is otherwise done.
        /// </summary>
        public event EventHandler<RowEventArgs> EditFinished;

        /// <summary>
        /// Component being wrapped inside the row.
        /// </summary>
        public readonly T Component;

        /// <summary>
        /// Determines if the component is new or if it was already inserted into the list.
        /// </summary>
        public bool IsNew
        {
            get;
            private set;
        }

        public AdvancedRow(T component, bool isNew)
        {
            Component = component;
            IsNew = isNew;
        }

        #region IEditableObject Members

        public void BeginEdit()
        {
            ExtensionMethods.Try(EditStarted, e => e(this, new RowEventArgs(this)));
        }

        public void EndEdit()
        {
            ExtensionMethods.Try(EditFinished, e => e(this, new RowEventArgs(this)));

            IsNew = false;
        }

        public void CancelEdit()
        {
            ExtensionMethods.Try(EditCancelled, e => e(this, new RowEventArgs(this)));
        }

        #endregion //IEditableObject Members

        #region IAdvancedRow Members

        object IAdvancedRow.Component { get { return Component; } }

        /// <summary>
        /// Triggered once the value of the component in this row has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        #endregion //IAdvancedRow Members

        /// <summary>
        /// Called when the row is put into a list; derived rows set themselves up there.
        /// </summary>
        protected virtual void SetupRow(AdvancedList<T> list)
        {
        }
    }
}
