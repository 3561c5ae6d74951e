namespace StoNavigator.Storage;

/// <summary>Editing session for a revision and its recorded working file.</summary>
public sealed record WorkSession(string Id, string RevisionId, string RelativePath,
    string OriginalHash, string CreatedAt);
