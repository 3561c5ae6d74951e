namespace StoNavigator.Storage;

/// <summary>Bearbeitungssitzung für eine Revision und ihre festgehaltene Arbeitsdatei.</summary>
public sealed record WorkSession(string Id, string RevisionId, string RelativePath,
    string OriginalHash, string CreatedAt);
