/*
 * Person registers a string Name and a collection of Address view models, and the script drives
 * one Person through ViewModel's graph operations. After each step Print shows the name, the dirty
 * and invalid flags, and the sizes of the collection's added, committed and removed segments.
 */
using System;
using System.Linq;
using Caffeine.Model;
using Caffeine.Model.Validation;

// Edits, validates, commits, removes a child, resets and clones a small graph, printing each state.
var person = new Person();
// 2 and 10 are the minimum and maximum lengths, so the one-character "A" below fails and Validate
// lists its errors.
person.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(false, true, 2, 10);
var home = new Address();
var work = new Address();
person.Addresses.Add(home);
person.Addresses.Add(work);
Print("added two addresses", person);

person.Name.Value = "A";
Print("name 'A'", person);
Console.WriteLine("  errors: " + string.Join("; ", person.Validate().SelectMany(pair => pair.Value)));

person.Name.Value = "Ada";
// CommitGraph moves both addresses from the added segment to the committed one and makes "Ada" the
// committed name.
person.CommitGraph();
Print("name 'Ada', committed", person);

// The removed address is committed, so it goes to the removed segment instead of simply
// disappearing.
person.Addresses.Remove(work);
Print("removed an address", person);

// ResetGraph brings the removed address back into the collection.
person.ResetGraph();
Print("reset", person);

person.Name.ValidationMethod = null; // BinaryFormatter on .NET 10 refuses delegates
// The copy is separate, so renaming it leaves the original still printing "Ada".
var copy = person.CloneGraph();
copy.Name.Value = "Bob";
Print("clone renamed", copy);
Print("original", person);

static void Print(string step, Person person)
{
    Console.WriteLine("{0}: name '{1}', dirty {2}, invalid {3}, addresses {4} (added {5}, committed {6}, removed {7})",
        step, person.Name.Value, person.IsDirty, person.IsInvalid, person.Addresses.Count,
        person.Addresses.AddedViewModels.Count, person.Addresses.CommittedViewModels.Count, person.Addresses.RemovedViewModels.Count);
}

[Serializable]
class Person : ViewModel
{
    public Person()
    {
        Name = RegisterStringProperty("Name");
        Addresses = RegisterViewModelCollectionProperty<Address>("Addresses");
    }

    public ViewModelProperty<string> Name { get; }
    public ViewModelCollection<Address> Addresses { get; }
}

[Serializable]
class Address : ViewModel
{
}
