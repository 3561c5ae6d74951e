/*
 * Declares the document kinds and revision states as two enums.
 */
namespace StoNavigator.Core;
public enum DocumentKind { Standard, Form }
public enum RevisionStatus { Draft, Active, Archived }
