/*
 * PowerUp attributes with enter and exit calls per PinballGameLogic, plus IActive and IEvolvable
 * tier members.
 */
using UnityEngine.EventSystems;

public interface IPowerUp : IActive, IEvolvable
{
    PowerUp.Attributes MyAttributes { get; set; }

    void OnEnter(PinballGameLogic pinball);

    void OnExit(PinballGameLogic pinball);
}
