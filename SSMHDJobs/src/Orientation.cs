/*
 * Defines four compass directions as an enum: north, south, east and west.
 */
namespace SSMHDJobs
{
	public enum Orientation
	{
		north,
		south,
		east,
		west
	};
}
