/*
 * Base for configuration assets that report whether they are the default.
 */
using UnityEngine;

public abstract class DefaultConfiguration : ScriptableObject
{
	public abstract bool IsDefault { get; }
}
