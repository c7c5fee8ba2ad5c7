/*
 * Observable collection of view models that rejects outside changes: clearing, inserting, removing
 * and replacing items throw InvalidOperationException unless an internal EditContext has put the
 * collection into edit mode. Internal code opens an EditContext, changes the items, then disposes
 * it to lock the collection again. Change notifications go through privately stored handlers that
 * are excluded from serialization.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Caffeine.Model
{
   [Serializable]
   public sealed class ReadOnlyViewModelCollection<T> : ObservableCollection<T> where T : ViewModel
   {
      internal ReadOnlyViewModelCollection() { }

      /// <summary>
      /// Kept out of serialization so subscribers are not written with the collection; after
      /// deserialization it is null, which OnCollectionChanged checks for.
      /// </summary>
      [NonSerialized]
      private NotifyCollectionChangedEventHandler _collectionChanged;

      public override event NotifyCollectionChangedEventHandler CollectionChanged
      {
         add
         {
            _collectionChanged += value;
         }
         remove
         {
            _collectionChanged -= value;
         }
      }

      /// <summary>
      /// Only one context may be open at a time; a second call before the first is disposed throws.
      /// </summary>
      internal EditContext GetEditContext()
      {
         return new EditContext(this);
      }

      [NonSerialized]
      private PropertyChangedEventHandler _propertyChanged;

      protected override event PropertyChangedEventHandler PropertyChanged
      {
         add
         {
            _propertyChanged += value;
         }
         remove
         {
            _propertyChanged -= value;
         }
      }

      protected override void ClearItems()
      {
         // Reached from the public Clear; the same guard in the other three overrides makes Add,
         // Insert, Remove and the indexer setter fail outside edit mode.
         if (!IsInEditMode)
            throw new InvalidOperationException("Collection cannot be changed");

         base.ClearItems();
      }

      protected override void InsertItem(int index, T item)
      {
         if (!IsInEditMode)
            throw new InvalidOperationException("Collection cannot be changed");

         base.InsertItem(index, item);
      }

      protected override void RemoveItem(int index)
      {
         if (!IsInEditMode)
            throw new InvalidOperationException("Collection cannot be changed");

         base.RemoveItem(index);
      }

      protected override void SetItem(int index, T item)
      {
         if (!IsInEditMode)
            throw new InvalidOperationException("Collection cannot be changed");

         base.SetItem(index, item);
      }

      /// <summary>
      /// Raises only the handlers stored in _collectionChanged and does not call the base
      /// implementation.
      /// </summary>
      protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
      {
         if (_collectionChanged != null)
            _collectionChanged(this, e);
      }

      protected override void OnPropertyChanged(PropertyChangedEventArgs e)
      {
         if (_propertyChanged != null)
            _propertyChanged(this, e);

         base.OnPropertyChanged(e);
      }

      private bool IsInEditMode
      {
         get;
         set;
      }

      /// <summary>
      /// Disposable scope that keeps the collection in edit mode from construction until Dispose,
      /// so a using block bounds the changes.
      /// </summary>
      internal sealed class EditContext : IDisposable
      {
         public EditContext(ReadOnlyViewModelCollection<T> collection)
         {
            _collection = collection;

            if (Collection.IsInEditMode)
               throw new InvalidOperationException("Collection is already in edit mode");

            Collection.IsInEditMode = true;
         }

         public void Dispose()
         {
            Collection.IsInEditMode = false;
         }

         private ReadOnlyViewModelCollection<T> Collection
         {
            get
            {
               return _collection;
            }
         }

         private readonly ReadOnlyViewModelCollection<T> _collection;
      }
   }
}
