// Stand-in for the game's server: Reborn's party and guild commands, which this classic server does not hold.
namespace GameServer
{
	public partial class Server
	{
		// The classic client never sends these while RebornSession is off; if one comes, it gets a plain answer.
		[Route("/v2/reborn.php")]
		string Reborn(Request r)
		{
			return "Les groupes n'existent que dans Reborn.";
		}
	}
}
