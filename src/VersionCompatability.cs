/*
 * The outcome of a version check: compatible, not compatible or malformed.
 */
namespace LanleVik
{
public enum VersionCompatability
{
    Compatible,
    Notcompatible,
    VersionMalformed
}
}
