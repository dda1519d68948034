/*
 * A ground patch that balls enter and leave. It gets group enter and exit notices, can start and
 * stop affecting a single ball, takes a timed duration, and carries an ID and an element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IGroundSurface : IEventSystemHandler, IElemental, IActive
{
    //方便使用
    GameObject MyGameObject { get; }
    string ID { get; }

    void SetTime(float duration);

    void OnBallEnterGroundSurfaceGroup(GameObject ball);

    void OnBallExitGroundSurfaceGroup(GameObject ball);

    void AffectBall(GameObject ball);

    void StopAffectBall(GameObject ball);

	/// <summary>
	/// The two explosion overloads take either the explosion GameObject or only its element, and
	/// cleanLevel defaults to normal in both.
	/// </summary>
	void OnAffectedByExplosion(GameObject explosion, CleanOozeLevel cleanLevel = CleanOozeLevel.normal);

	void OnAffectedByExplosion(ElementType element, CleanOozeLevel cleanLevel = CleanOozeLevel.normal);
}
