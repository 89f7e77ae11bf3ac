/*
 * Minimal game mode that spawns the player and then the player's car on awake, does nothing per
 * frame and uses "Default" as its key prefix.
 */
using AwesomeEngine.Core.Managers;

namespace RenviRel.Gameplay.GameModes.Default
{
	/// <summary>
	/// For developer debugging purposes.
	/// </summary>
	public class DefaultGameMode : OcGameMode
	{
		protected override void AwakeGameMode ()
		{
			SpawnPlayer();
			SpawnPlayerCar();
		}
		
		protected override void UpdateGameMode ()
		{
			
		}
		
		protected override string GetKeyPrefix ()
		{
			return "Default";
		}
	}
}
