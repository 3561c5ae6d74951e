/*
 * Records that carry one import package, the outcome of checking it against stored data, and the
 * counts produced when it is applied.
 */
namespace StoNavigator.Storage;

public sealed record ImportPackage(int Format,string PackageId,PackageItem Standard,List<PackageItem>Forms,List<PackageLink>Links,List<string>Questions);
public sealed record ImportCheck(ImportPackage Package,string ManifestHash,string SourceHash,bool AlreadyApplied,List<string>Changes,List<string>Questions);
public sealed record ImportResult(bool AlreadyApplied,string StandardRevisionId,string Backup,int Documents,int Revisions,int Links);
