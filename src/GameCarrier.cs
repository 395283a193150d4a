using System.Collections.Generic;
using UnityEngine;

public class GameCarrier : MonoBehaviour
{
	public string cName;
	public float hourSpeed = 4.0f;
	
	//<summary>
	//保存实体的函数
	//</summary>	
	private List<GameLogic.FunctionEntry> m_methods = new List<GameLogic.FunctionEntry>(); 
	
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}
	
	public void onMovement()
	{
		foreach(GameLogic.FunctionEntry func in m_methods) {
			func.operate(1, null);
		}
	}

}
