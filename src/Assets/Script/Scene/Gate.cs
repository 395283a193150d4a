/*
 * Holds a gate's own number and the scene and gate it links to, and persists these three values as
 * part of the Part save and load stream.
 */
using UnityEngine;
using GameLogic;
using System.IO;

public class Gate : Part
{
    public int gateID;
    public string targetScene;
    public int targetGateID;

    public Gate() { m_type = Type.GATE; partId = -10; }

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    /// <summary>
    /// Reads the fields in the order _onSave writes them (int, string, int); changing one side
    /// without the other misreads the stream.
    /// </summary>
    protected override void _onLoad(BinaryReader reader)
    {
        gateID = reader.ReadInt32();
        targetScene = reader.ReadString();
        targetGateID = reader.ReadInt32();
    }

    protected override void _onSave(BinaryWriter writer)
    {
        writer.Write(gateID);
        writer.Write(targetScene);
        writer.Write(targetGateID);
    }
}
