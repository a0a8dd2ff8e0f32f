/*
 * Holds health, mana and stamina as current and maximum integer pairs plus a float movement speed,
 * each marked SyncVar for Mirror synchronization.
 */
using UnityEngine;
using Mirror;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class AbstractObject : NetworkBehaviour
{
    // Server authoratative 

    // Networked Variables from SERVER to CLIENTS
    [SyncVar]
    public int healthCurrent;

    [SyncVar]
    public int healthMax;

    [SyncVar]
    public int manaCurrent;

    [SyncVar]
    public int manaMax;

    [SyncVar]
    public int staminaCurrent;

    [SyncVar]
    public int staminaMax;

    [SyncVar]
    public float movementSpeed;
}
