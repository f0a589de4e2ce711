/*
 * Deals curDamage to any Player-tagged collider that enters this trigger by calling TakeDamage on
 * that object's PlyerController component. Attack can also be called directly with a player
 * object.
 */
using UnityEngine;
using GameJam.PlayerController;


public class AttackColider : MonoBehaviour
{
    public float curDamage;
    public void Attack(GameObject player)
    {
        player.GetComponent<PlyerController>().TakeDamage(curDamage);

        Debug.Log($"{gameObject.name} ATTACKS with {curDamage} damage!");

    }

    public void OnTriggerEnter(Collider col)
    {
        if (col.CompareTag("Player"))
        {
            Attack(col.gameObject);
        }

    }
}
