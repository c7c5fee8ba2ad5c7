namespace Caffeine.Model {
   /// <summary>
   /// Manages a single property of a <see cref="ViewModel">viewmodel</see>.
   /// </summary>
   public interface ICommittableProperty {
      /// <summary>
      /// Gets the viewmodel associated with this instance.
      /// </summary>
      /// <value>The parent.</value>
      ViewModel Parent { get; }

      /// <summary>
      /// Gets the name of this property.
      /// </summary>
      string Name { get; }

      /// <summary>
      /// Indicates whether this instance is dirty.
      /// </summary>
      bool IsDirty { get; }

      /// <summary>
      /// Commits the <see cref="IViewModelProperty.Value">value</see> of this instance to make it the new committed value.
      /// All changes made to this instance are discarded after calling this method.
      /// </summary>
      void Commit();

      /// <summary>
      /// Rolls this instance back to its committed value.
      /// All changes made to this instance are discarded after calling this method.
      /// </summary>
      void Reset();
   }
}
