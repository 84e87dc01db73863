using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Silverlight
{
    /// <summary>
    /// Grid-facing list of BindableObjects. Deleted objects are staged in _deletedBindableObjects
    /// until Delete() finishes its pass.
    /// </summary>
    public class BindableObjectCollection : ObservableCollection<object>
    {
        Collection<BindableObject> _deletedBindableObjects;
        public BindableObjectCollection()
            : base()
        {
            _deletedBindableObjects = new Collection<BindableObject>();
        }
        #region Add
        /// <summary>
        /// Both row events are hooked before the object is listed. A Reset is raised after the
        /// item-level Add so bound controls rebuild their view.
        /// </summary>
        internal BindableObject Add(BindableObject bindableObject)
        {
            bindableObject.DeleteFromCollection += new EventHandler<EventArgs>(BindableObject_DeleteFromCollection);
            bindableObject.RemoveFromCollection += new EventHandler<EventArgs>(BindableObject_RemoveFromCollection);
            // The cast to object selects the inherited Add(object). Without it this overload would
            // call itself.
            this.Add((object)bindableObject);
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return bindableObject;
        }
        #endregion //Add
        /// <summary>
        /// Add a record and a new bindableObject to the collection and database
        /// </summary>
        public void Add()
        {
            // No-op when nothing subscribes. The owning DataView subscribes in its constructor.
            if (this.AddRecord != null)
            {
                this.AddRecord(this, new EventArgs());
            }
        }
        internal event EventHandler<EventArgs> AddRecord;
        #region Delete
        /// <summary>
        /// When bindableObject which is selected, is set to Deleted all the other bindableObjects which are also seleted are set to Deleted.
        /// The set is delayed until current recalculation is finished
        /// </summary>
        public void Delete()
        {
            // Walked backwards: an object whose row is new leaves the list at once through
            // RemoveFromCollection, and only the slots already passed shift. The others are
            // removed in the second pass.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                BindableObject bindableObject = (BindableObject)this[i];
                if (bindableObject.GetSelected())
                {
                    bindableObject.SetDeleted();
                    _deletedBindableObjects.Add(bindableObject);
                }
            }
            for (int i = 0; i < _deletedBindableObjects.Count; i++)
            {
                // Entries already gone from the list, such as those staged by
                // BindableObject_DeleteFromCollection, are ignored because Remove returns false.
                base.Remove(_deletedBindableObjects[i]);
            }
            // Cleared so staged objects are not removed again on the next Delete().
            _deletedBindableObjects.Clear();

        }
        #endregion //Delete

        /// <summary>
        /// Rejects all the changes from all the bindableObjects
        /// </summary>
        public void RejectChanges()
        {
            for (int i = 0; i < this.Count; i++)
            {
                ((BindableObject)this[i]).RejectChanges();
            }
        }
        #region Remove
        internal void Remove(BindableObject bindableObject)
        {
            bindableObject.RemoveFromCollection -= new EventHandler<EventArgs>(BindableObject_RemoveFromCollection);
            // The cast to object selects the inherited Remove(object) rather than recursing into
            // this method.
            this.Remove((object)bindableObject);
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        private void BindableObject_DeleteFromCollection(object sender, EventArgs e)
        {
            BindableObject bindableObject = (BindableObject)sender;
            // Stays staged until the next Delete() clears the list.
            _deletedBindableObjects.Add(bindableObject);
            this.Remove(bindableObject);
        } 
        #endregion //Remove
        void BindableObject_RemoveFromCollection(object sender, EventArgs e)
        {
            Remove((BindableObject)sender);
        }
    }
}
