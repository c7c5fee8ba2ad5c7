using System.Collections.Generic;

namespace Caffeine.Model
{
   /// <summary>
   /// Represents the method that processes a child <see cref="ViewModelContainer"/>.
   /// </summary>
   /// <param name="child">The child container being processed.</param>
   /// <param name="graphDepth">The graph depth.</param>
   /// <param name="currentChildren">The current children.</param>
   /// <param name="returnChild">if set to a value indicating whether this child should be returned to the caller.</param>
   /// <param name="recurseNextLevel">if set to a value indicating the next level should be processed for this child.</param>
   public delegate void ProcessViewModelContainerDel(ViewModelContainer child, uint graphDepth, IEnumerable<ViewModelContainer> currentChildren, ref bool returnChild, ref bool recurseNextLevel);
}
