namespace BaseRazorClassLibrary.ViewModels.Users;

/// <summary>
/// A group of users. Two groups are the same group when their ids are equal
/// (lists read from different requests are compared, e.g. with Except and Contains).
/// </summary>
public class GroupViewModel
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public override bool Equals(object obj) => obj is GroupViewModel other && Id == other.Id;

    public override int GetHashCode() => Id.GetHashCode();
}
