/*
 * Spawns copies of follower at the spawner's height, one per interval, until maxSpawn have been
 * made.
 */
using System;
using System.Collections;
using UnityEngine;
[System.Serializable]
public class ViralSpawner : MonoBehaviour
{
  public Rigidbody follower;
  public float intervals = 2.0f;
  public int maxSpawn = 10;
  private int currSpawn = 0;
  public virtual void Start()
  {
    StartCoroutine(Spawn());
  }
  public virtual IEnumerator Spawn()
  {
    while(currSpawn < maxSpawn)
    {
      Instantiate(follower, 
                  new Vector3(UnityEngine.Random.Range(-20, 20), transform.position.y, UnityEngine.Random.Range(-20, 20)),
                  transform.rotation);
      currSpawn++;
      yield return new WaitForSeconds(intervals);
    }
  }
}
