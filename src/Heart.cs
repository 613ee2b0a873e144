/*
 * Only holds an index; Start and Update are empty.
 */
using UnityEngine;

public class Heart : MonoBehaviour
{
	public int index;
	
	void Start()
	{
	}
	
	void Update()
	{	
	}
}
