using System;

/// <summary>
/// Something that throws sparks, such as <see cref="ArrowSpark"/>; a heat source it touches catches fire.
/// </summary>
public interface ISparkSource
{
    event Action Sparking;
}
