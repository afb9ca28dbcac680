namespace Zalnovia.Core.UDP
{
}
