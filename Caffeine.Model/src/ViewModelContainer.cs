using System.Diagnostics;

namespace Caffeine.Model
{
   /// <summary>
   /// Container class that returns internal information about a ViewModel instance. 
   /// </summary>
   /// <remarks>Instances of this type are thread-safe after construction.</remarks>
   public sealed class ViewModelContainer
   {
      /// <summary>
      /// Initializes an instance of the <see cref="ViewModelContainer"/> class.
      /// </summary>
      internal ViewModelContainer(ViewModel viewModel, ViewModelState state, ICommittableProperty property)
      {
         // Only debug builds check these; release builds accept null without complaint.
         Debug.Assert(viewModel != null);
         Debug.Assert(property != null);

         // All fields are readonly and set once here, which is what makes instances thread-safe
         // after construction.
         _viewModel = viewModel;
         _state = state;
         _property = property;
      }

      /// <summary>
      /// Gets the ViewModel that contains the data.
      /// </summary>
      public ViewModel ViewModel
      {
         get
         {
            return _viewModel;
         }
      }

      /// <summary>
      /// Gets the state of the <see cref="ViewModel">ViewModel</see>.
      /// </summary>
      public ViewModelState State
      {
         get
         {
            return _state;
         }
      }

      /// <summary>
      /// The property of the parent that holds the contained ViewModel.
      /// </summary>
      public ICommittableProperty Property
      {
         get
         {
            return _property;
         }
      }

      private readonly ViewModel _viewModel;
      private readonly ICommittableProperty _property;
      private readonly ViewModelState _state;
   }
}
