using System;
using Caffeine.Model;

namespace Caffeine.Tests.Model
{
    /// <summary>
    /// A view model of the tests' own with one property of each kind that ViewModel registers.
    /// </summary>
    [Serializable]
    public class Node : ViewModel
    {
        public Node()
        {
            Name = RegisterStringProperty("Name");
            Age = RegisterValueTypeProperty<int>("Age");
            Score = RegisterNullableValueTypeProperty<int>("Score");
            Child = RegisterChildViewModelProperty<Node>("Child");
            Children = RegisterViewModelCollectionProperty<Node>("Children");
        }

        public ViewModelProperty<string> Name { get; }
        public ViewModelProperty<int> Age { get; }
        public ViewModelProperty<int?> Score { get; }
        public ViewModelProperty<Node> Child { get; }
        public ViewModelCollection<Node> Children { get; }
    }

    [Serializable]
    public class OtherNode : Node
    {
    }
}
