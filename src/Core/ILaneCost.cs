namespace Eel.Core
{
    /// <summary>
    /// An extra cost for a lane running over a range of cells.
    /// </summary>
    public interface ILaneCost
    {
        /// <param name="vertical">The lane's orientation.</param>
        /// <param name="at">The cell index.</param>
        /// <param name="from">The run's first index along the opposite axis.</param>
        /// <param name="to">The run's last index along the opposite axis.</param>
        float Extra(bool vertical, float at, float from, float to);
    }
}
