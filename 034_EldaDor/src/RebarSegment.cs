/*
 * Stores one bar segment as a direction and a parameter index, set once in the constructor and
 * read-only afterwards; values are kept exactly as given, with no normalizing or range checks.
 */
namespace EldaDor;

/// <summary>
/// One straight segment of a reinforcing bar, given by its direction.
/// </summary>
public sealed class RebarSegment
{
    #region Properties

    /// <summary>
    /// The direction, x-axis.
    /// </summary>
    public double DirectionX { get; }

    /// <summary>
    /// The direction, y-axis.
    /// </summary>
    public double DirectionY { get; }

    public int ParameterIndex { get; }

    #endregion


    #region Methods

    public RebarSegment(double directionX, double directionY, int parameterIndex)
    {
        DirectionX = directionX;
        DirectionY = directionY;
        ParameterIndex = parameterIndex;
    }

    #endregion
}
