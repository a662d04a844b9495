/*
 * Declares the enumerations for the game's phases and its two game types, standard and freestyle.
 */
namespace Tangram
{
	public enum Phase
	{
	   START,
	   SELECT_GAME,
	   SELECT_PUZZLE,
	   SELECT_PATTERN,
	   SHUFFLE,
	   CROSSHAIR_INTRO,
	   CROSSHAIR_WAIT_FOR_SELECTION,
	   CROSSHAIR_MOVE,
	   CROSSHAIR_OUTRO,
	   PLAY
	}
	
	public enum GameType {STANDARD, FREESTYLE}
}
