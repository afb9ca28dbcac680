public enum UITagNames
{
    None,
    Custom
}
