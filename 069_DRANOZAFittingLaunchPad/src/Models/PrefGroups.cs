/*
 * Records that group preference strings under an Id and an optional Name, with a PrefSection
 * holding a list of these groups.
 */
using System.Collections.Generic;

namespace DRANOZA.Fitting.LaunchPad.Models
{
internal record PrefGroup
{
    public const string Default = "";
    public PrefGroup(string Id, List<string> Preferences, string Name = "")
    {
        this.Id = Id;
        this.Name = Name;
        this.Preferences = Preferences;
    }
    public string Id { get; init; }
    public string Name { get; init; }
    /// <summary>
    /// Unlike Id and Name, Preferences can be reassigned after construction.
    /// </summary>
    public List<string> Preferences { get; set; }

    /// <summary>
    /// Uses the constructor's parameter order, so deconstructing a group gives Id, Preferences,
    /// Name.
    /// </summary>
    public void Deconstruct(out string Id, out List<string> Preferences, out string Name)
    {
        Id = this.Id;
        Preferences = this.Preferences;
        Name = this.Name;
    }
}
internal record PrefSection(List<PrefGroup> Groups);
}
