/*
 * Plain holder of a character's home, school and company ids and the ids of scenes it can reach.
 */
using System.Collections.Generic;

/// 角色子属性：家、学校、公司，以及可以前往的场景（存档时整体序列化）
public class CharacterSubData
{
    public int homeId;
    public int schoolId;
    public int companyId;
    public List<int> sceneList = new List<int>();
}
