/*
 * Returns the display label for a method index on a logic object. The object's runtime type is
 * tested against a fixed sequence of attribute kinds, and the first match picks the label table.
 * Any type or index not covered returns null.
 */
using GameLogic;

public static class LogicObjectMethodEnum {
    // 获得指定逻辑对象的指定方法的字符描述
    public static string getMethodNameByEnum(ILogicObject ao, int idx) {
        // The type checks run in this order and the first match decides, so an object that is an
        // AttributeGradeValue never reaches the AttributeValue table.
        if (ao is AttributeGradeValue) {
            switch (idx) {
                // This table covers indices 0 to 5; any other index falls through to the null at
                // the end.
                case 0: return "增加";
                case 1: return "临时增加";
                case 2: return "置为";
                case 3: return "按比增加";
                case 4: return "级别范围增加";
                case 5: return "级别范围临时增加";
            }
        }
        else if (ao is AttributeValue) {
            switch (idx) {
                case 0: return "增加";
                case 1: return "临时增加";
                case 2: return "置为";
                case 3: return "按比增加";
            }
        }
        else if (ao is AttributeValueArray) {
            switch (idx) {
                case 0: return "设置值";
                case 1: return "设置描述";
                case 2: return "设置描述和值";
            }
        }
        else if (ao is AttributeLevel) {
            switch (idx) {
                case 0: return "经验值增加";
                case 1: return "等级增加";
                case 2: return "等级临时增加";
                case 3: return "等级置为";
                case 4: return "经验范围增加";
            }
        }
        else if (ao is AttributeZeal) {
            switch (idx) {
                case 0: return "增加消耗值";
                case 1: return "增加恢复速率";
                case 2: return "增加等级上限";
                case 3: return "按比增加值";
            }
        }

        // For example, an AttributeValue with idx 4, or any object that is none of these types,
        // gets null.
        return null;
    }
}
