namespace RenviRel.World.Traffic.Roads
{
	/// <summary>
	/// A road whose lanes run straight on: a lane leads on into the lane of this road that begins nearest its end.
	/// </summary>
	public class StraightRoad : Road
	{
		public override Lane GetConnectingLane(Lane lane)
		{
			return FindClosestLane(lane);
		}
	}
}
