/*
 * Committable collection property that reports its view models as added, removed and committed
 * groups.
 */
using System.Collections.Generic;

namespace Caffeine.Model {
    internal interface IViewModelCollection : ICommittableProperty {
        IEnumerable<ViewModel> AddedViewModels { get; }
        IEnumerable<ViewModel> RemovedViewModels { get; }
        IEnumerable<ViewModel> CommittedViewModels { get; }
    }
}
