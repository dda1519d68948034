/*
 * Spawner of a ZombieWave: activates single zombies, reports each spawn and the finish of all
 * spawns through settable callbacks, can Stop, and exposes its GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public interface IZombieSpawner : IElemental, IActive, IEventSystemHandler
{
    ZombieWave GetZombieWave { get; }

    void ActivateZombie(AbstractCharacterLogic zombie);

    Action<IZombieSpawner> delegateOnAllZombieSpawned { get; set; }

    Action<IZombieSpawner, GameObject> delegateOnZombieSpawned { get; set; }

    void Stop();

    GameObject GetGameObject();
}
