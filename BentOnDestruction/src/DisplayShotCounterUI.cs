/*
 * Shows the player's remaining lives on a text element, worked out each frame from counters that
 * ECS systems keep in the default world. Entities arrive through SetReceivedEntity, and Update
 * does nothing until both the gun entity and the character entity have been stored and still
 * exist. Each shot fired costs one life, and each hit taken costs DamageTakenFromMeanies. When the
 * shown value reaches zero, the counters freeze and a game-over popup is requested. The static
 * Instance also lets other scripts read the cached player position.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using TMPro;

public class DisplayShotCounterUI : MonoBehaviour, IReceiveEntity
{
    public static DisplayShotCounterUI Instance;
    [Header("Interface")]
    public TMP_Text ShotCounterText;
    public GameObject DamagedIcon;

    [Header("Game play")]
    public int lives = 50;
    public int DamageTakenFromMeanies = 5;

    private Entity m_CharacterEntity;
    private Entity m_CharacterGunEntity;
    private int lastShotCounter;
    private int HitCounter;
    private int DamageCounter;
    public bool isOutOfLives;

    private Vector3 PlayerPos;
    private void Awake()
    {
        Instance = this;

        // The upgrade value replaces the inspector value before it is first shown, so the starting
        // display matches it.
        if (UpgradeSystem.Instance != null && UpgradeSystem.Instance.isUpgradeLives)
        {
            lives = UpgradeSystem.Instance.UpgrateLivesCounter();
        }

        ShotCounterText.text = lives.ToString();
        lastShotCounter = 0;
        DamagedIcon.SetActive(false);
    }

    // Unity Entities 1.0 OOP MB doesnt have Authoring Baker anymore... but we can use a manual communication via IReceiveEntity
    public void SetReceivedEntity(Entity entity)
    {
        if (World.DefaultGameObjectInjectionWorld != null)
        {
            // Gun is tested first, so an entity carrying both components is stored only as the gun
            // entity.
            if (World.DefaultGameObjectInjectionWorld.EntityManager.HasComponent<Gun>(entity))
            {
                m_CharacterGunEntity = entity;
                Debug.Log("Got the Entity!");
            }
            else if (World.DefaultGameObjectInjectionWorld.EntityManager
                     .HasComponent<CharacterControllerComponentData>(entity))
            {
                m_CharacterEntity = entity;
                Debug.Log("Got the Entity!");
            }
        }

        Debug.Log("Set Received Entity Exit");
    }

    private void Update()
    {
        // Both fields start as Entity.Null, which Exists reports as missing, so this guard holds
        // until both entities have been received.
        if (!World.DefaultGameObjectInjectionWorld.IsCreated ||
            !World.DefaultGameObjectInjectionWorld.EntityManager.Exists(m_CharacterGunEntity) ||
            !World.DefaultGameObjectInjectionWorld.EntityManager.Exists(m_CharacterEntity))
        {
            Debug.Log("Stuck in return");
            return;
        }


        var gun = World.DefaultGameObjectInjectionWorld.EntityManager.GetComponentData<Gun>(m_CharacterGunEntity);
        var transform =
            World.DefaultGameObjectInjectionWorld.EntityManager.GetComponentData<LocalTransform>(m_CharacterEntity);
        var playerShot =
            World.DefaultGameObjectInjectionWorld.EntityManager.GetComponentData<CharacterControllerComponentData>(
                m_CharacterEntity);

        PlayerPos = transform.Position;

        // The player position keeps refreshing after game over, but the life counters stop
        // changing.
        if (isOutOfLives) return;
        if (lastShotCounter != gun.ShotCounter)
        {
            UpdateLives(gun);
        }

        if (HitCounter != playerShot.HitCounter)
        {
            // The hit count is synced before UpdateLives, so the damage counter rises only when
            // the ECS value changes.
            HitCounter = playerShot.HitCounter;
            PlayerGotShot();
            UpdateLives(gun);
        }
    }

    private void UpdateLives(Gun gun)
    {
        // Example: lives 50, 10 shots and 2 hits at 5 damage gives 50 - 10 - 10 = 30.
        int displayNo = lives - gun.ShotCounter - GetDamageDifferece();
        ShotCounterText.text = displayNo.ToString();
        lastShotCounter = gun.ShotCounter;

        if (displayNo <= 0)
        {
            StartGameOver();
        }
    }

    private void StartGameOver()
    {
        isOutOfLives = true;
        Debug.Log("Game over!");
        if (EntityTargetCounter.Instance != null)
        {
            EntityTargetCounter.Instance.GameOverPopUp();
        }
    }

    public Vector3 GetPlayerPosition()
    {
        return PlayerPos;
    }

    public void PlayerGotShot()
    {
        Debug.Log("The player just got shot!!");
        DamageCounter++;
        StartCoroutine(DisplayDamage());
    }

    private int GetDamageDifferece()
    {
        return DamageCounter * DamageTakenFromMeanies;
    }

    /// <summary>
    /// Blinks the damage icon for 0.15 s. The trailing wait only delays the end of the coroutine.
    /// </summary>
    IEnumerator DisplayDamage()
    {
        DamagedIcon.SetActive(true);
        yield return new WaitForSeconds(0.15f);
        DamagedIcon.SetActive(false);
        yield return new WaitForSeconds(0.15f);
    }
}
