/// <summary>
/// Animation of the smith's bell: it plays its hit animation when the ball strikes it.
/// </summary>
public class BellAnimLogic : NormalBounceAnimLogic
{
}
