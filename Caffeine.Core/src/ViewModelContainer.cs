using System;

namespace Caffeine.Core
{
    /// <summary>
    /// Contains information about the view model object, its state and a specified property contained within
    /// </summary>
    public sealed class ViewModelContainer
    {
        /// <summary>
        /// The view model object
        /// </summary>
        private readonly ViewModelBase _viewModel;

        /// <summary>
        /// The state of the view model object
        /// </summary>
        private readonly ViewModelState _state;

        /// <summary>
        /// The view model property within the view model object contained in this container object
        /// </summary>
        private readonly ICommittableProperty _property;

        /// <summary>
        /// Initialises an instance of ViewModelContainer
        /// </summary>
        /// <param name="viewModel">The view model object</param>
        /// <param name="state">The state of the view model object</param>
        /// <param name="property">The view model property within the view model object contained in this container</param>
        internal ViewModelContainer(ViewModelBase viewModel, ViewModelState state, ICommittableProperty property)
        {
            // viewModel and property must not be null. state is stored without a check.
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // All three fields are readonly, so a container always refers to the objects it was
            // created with.
            _viewModel = viewModel;
            _state = state;
            _property = property;
        }

        /// <summary>
        /// The view model object
        /// </summary>
        public ViewModelBase ViewModel { get { return _viewModel; } }

        /// <summary>
        /// The state of the view model object
        /// </summary>
        public ViewModelState State { get { return _state; } }

        /// <summary>
        /// The view model property within the view model object contained in this container
        /// </summary>
        public ICommittableProperty Property { get { return _property; } }
    }
}
