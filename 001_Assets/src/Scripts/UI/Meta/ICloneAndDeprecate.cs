/// <summary>
/// Marks the UI framework components that the editor tooling may clone into a project and later deprecate.
/// </summary>
public interface ICloneAndDeprecate
{
}
