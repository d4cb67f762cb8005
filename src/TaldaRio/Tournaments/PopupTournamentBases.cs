/*
 * Declares a tournament popup type that adds nothing to PopupGeneric.
 */
namespace TaldaRio.Tournaments
{
	public class PopupTournamentBases : PopupGeneric
	{

	}
}
