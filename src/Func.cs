/*
 * Static helpers shared across the game: easing curves over a 0–1 factor, 2D ray and segment
 * geometry, XML load and save through XmlSerializer, range and probability checks, point layouts
 * on arcs or rows, random pickers and small UI helpers. The geometry methods build on each other.
 * isRayIntersect and isTwoLineIntersect solve the line equations, then accept a point only if
 * isPointInLine puts it on the segment. Every comparison goes through equal_Vector2 and
 * TOLERANCE_ZERO, so changing that constant shifts all of them together.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Runtime.Remoting;

public static class Func
{
	public const float TOLERANCE_ZERO = 0.001f;

	/// <summary>
	/// Results of isTwoLineIntersect: CROSS is one crossing point, ADJACENT a shared endpoint,
	/// COLLINEAR a partial overlap of parallel segments, and CONTAINS one segment lying wholly on
	/// the other.
	/// </summary>
	public enum CrossType
	{
		NO_CROSS = 0,
		CROSS,
		ADJACENT,
		COLLINEAR,
		CONTAINS,
	}

	//射线类型，isRayIntersect的type参数
	public static class Road
	{
		/// <summary>
		/// These values match the cases that the length-limited isRayIntersect switches on through
		/// its type argument.
		/// </summary>
		public const int NONE = 0;
		public const int MAIN = 1;
	}

	//curve

	//三角余弦(Cosine)函数曲线，从大到小
	public static float curve_slowFast(float factor, float range = 1.0f)
	{
		// Inside range the value is 1 − cos(π·factor/(2·range)), rising slowly from 0 to 1 at
		// factor = range; factor 0.5 with range 1 gives about 0.293.
		if (factor < range) {
			return (float)(Math.Cos(Math.PI * (factor / range + 2) * 0.5) + 1);
		}
		return 1;
	}
	
	public static float curve_slowFast_inverse (float factor, float range = 1.0f)
	{
		if (factor < range) {	
			// With range 1 this reduces to 2·acos(1 − factor)/π, which undoes curve_slowFast, so
			// 0.293 maps back to 0.5.
			return -(float)(Math.Acos(factor - 1) / Math.PI * 2 - 2) * range;
		}
		return 1;
	}
	
	//三角正弦(Sine)函数曲线，从小到大
	public static float curve_fastSlow(float factor, float range = 1.0f)
	{
		if (factor > 1 - range) {
			// Above 1 − range the value is sin(π·(factor − 1 + range)/2), starting at 0 there and
			// rising fast at first; with range 1, factor 0.5 gives about 0.707. Factors at or
			// below 1 − range return 1.
			return (float)Math.Sin(Math.PI * (factor - 1 + range) * 0.5);
		}
		return 1;
	}

	public static float curve_fastSlow_inverse(float factor, float range = 1.0f)
	{
		if (factor > 1 - range) {
			// With range 1 this is 2·asin(factor)/π, which undoes curve_fastSlow, so 0.707 maps
			// back to 0.5.
			return (float)(Math.Asin(factor) * 2 / Math.PI) + 1 - range;
		}
		return 1;
	}
	
	//先慢后快后慢函数曲线
	public static float curve_slowFastSlow(float factor, float range = 0.5f)
	{
		// The cap keeps the two end bands from overlapping. With range 0.5, factor 0.25 gives
		// about 0.293 and factor 0.75 gives sin(π/8), about 0.383.
		if (range > 0.5f) 
			range = 0.5f;
		
		if (factor < range) {
			return (float)(Math.Cos(Math.PI * (factor / range + 2) * 0.5) + 1);
		} else if (factor > 1 - range) {
			return (float)Math.Sin(Math.PI * (factor - 1 + range) * 0.5);
		}
		return 1;
	}
	
	//先慢后快后慢, slowRange为开始和结尾慢速的区域，例如
	//slowRange = 0.2f //那么会有如下曲线 
	//factor    0  0.2      0.8     1
	//            |<-->|             |
	//            |<------->|       |
	//            |         |<----->|
	public static float curve_slowFastFastSlow(float factor, float slowRange)
	{		
		// Each end band is rescaled to 0–1 and passed to a one-sided curve with range 1. With
		// slowRange 0.2, factor 0.1 gives curve_slowFast(0.5), about 0.293, and factor 0.9 gives
		// curve_fastSlow(0.5), about 0.707.
		if (factor < slowRange) {
			return curve_slowFast(factor / slowRange);
		} else  if (factor > 1 - slowRange) {
			return curve_fastSlow((factor - 1 + slowRange) / slowRange);
		}
		return 1;
	}

	/// <summary>
	/// Rotates counterclockwise by a number of degrees in the x-y plane and drops z, so (1, 0, 5)
	/// rotated by 90 gives about (0, 1, 0).
	/// </summary>
	public static Vector3 vectorRotate(Vector3 vector, float angle)
	{
		float a = angle * (float)Math.PI / 180;
		float cosA = (float)Math.Cos(a);
		float sinA = (float)Math.Sin(a);
		
		return new Vector3(cosA * vector.x - sinA * vector.y, sinA * vector.x + cosA * vector.y, 0);
	}

	public static Vector2 vectorRotate(Vector2 vector, float angle)
	{
		float a = angle * (float)Math.PI / 180;
		float cosA = (float)Math.Cos(a);
		float sinA = (float)Math.Sin(a);
		
		return new Vector2(cosA * vector.x - sinA * vector.y, sinA * vector.x + cosA * vector.y);
	}

	//判断射线是否与直线相交，TOLERANCE_ZERO为可允许浮点误差
	public static bool isRayIntersect(Vector2 origin, Vector2 direction, Vector2 linePointA, Vector2 linePointB, ref Vector2 intersection)
	{
		if (equal_Vector2(origin, linePointA, TOLERANCE_ZERO)) {
			intersection = linePointA;
			return true;
		}

		if (equal_Vector2(origin, linePointB, TOLERANCE_ZERO)) {
			intersection = linePointB;
			return true;
		}

		Vector2 lineDir = linePointB - linePointA;
		Vector2 pointToOrigin = linePointA - origin;
		// n0 is the cross product of the two directions. A value near zero means they are
		// parallel, and returning here also avoids dividing by it below.
		float n0 = direction.y * lineDir.x - direction.x * lineDir.y;
		if (Math.Abs(n0) < TOLERANCE_ZERO)
			return false;

		// intersection is written here even when the method then returns false.
		intersection.x = (direction.x * lineDir.x * pointToOrigin.y + direction.y * lineDir.x * origin.x - lineDir.y * direction.x * linePointA.x) / n0;
		intersection.y = -(direction.y * lineDir.y * pointToOrigin.x + direction.x * lineDir.y * origin.y - lineDir.x * direction.y * linePointA.y) / n0;
		
		// Vector2.Angle is in degrees, so the point must lie within 0.001° of the ray direction,
		// which rejects points behind the origin.
		if (Math.Abs(Vector2.Angle(intersection - origin, direction)) <= TOLERANCE_ZERO && isPointInLine(intersection, linePointA, linePointB))		
			return true;

		return false;
	}

	//判断射线是否与直线相交，只相交小于等于射线长度的交点
	public static bool isRayIntersect(Vector2 origin, Vector2 direction, float length, int type, Vector2 linePointA, Vector2 linePointB, ref Vector2 intersection)
	{
		if (equal_Vector2(origin, linePointA, TOLERANCE_ZERO)) {
			intersection = linePointA;
			return true;
		}

		if (equal_Vector2(origin, linePointB, TOLERANCE_ZERO)) {
			intersection = linePointB;
			return true;
		}
		
		Vector2 lineDir = linePointB - linePointA;
		Vector2 pointToOrigin = linePointA - origin;
		float n0 = direction.y * lineDir.x - direction.x * lineDir.y;
		if (Math.Abs(n0) < TOLERANCE_ZERO)
			return false;
			
		intersection.x = (direction.x * lineDir.x * pointToOrigin.y + direction.y * lineDir.x * origin.x - lineDir.y * direction.x * linePointA.x) / n0;
		intersection.y = -(direction.y * lineDir.y * pointToOrigin.x + direction.x * lineDir.y * origin.y - lineDir.x * direction.y * linePointA.y) / n0;

		// Points on the segment within length of the origin are then judged by type. Type 0 has no
		// direction test, so hits behind the origin also count; type 1 adds the angle test; any
		// other type returns false.
		if (isPointInLine(intersection, linePointA, linePointB)) {
			float l = (intersection - origin).magnitude;
			
			if (l <= length) {//检查长度，小于该长度则射线的射程范围内
				switch(type) {
				case 0://冰冻线  0
					return true;
				case 1://火焰线  1
					if (Math.Abs(Vector2.Angle(intersection - origin, direction)) <= TOLERANCE_ZERO) {//只点击直线的交点
						return true;
					}
					break;
				}
			}
		}
		
		return false;
	}

	public static bool equal_Vector2(Vector2 left, Vector2 right, float tolerance = TOLERANCE_ZERO)
	{
		// Each axis must differ by at most TOLERANCE_ZERO, which forms a square box, so (1, 1) and
		// (1.0005, 0.9995) count as equal.
		if (left.x > right.x + TOLERANCE_ZERO ||
		   	left.x < right.x - TOLERANCE_ZERO ||
		   	left.y > right.y + TOLERANCE_ZERO ||
		    left.y < right.y - TOLERANCE_ZERO) {
			return false;
		}
		
		return true;
	}

	//插入点p，判断是否在线上
	public static bool isPointInLine(Vector2 p, Vector2 linePointA, Vector2 linePointB)
	{
		if (equal_Vector2(p, linePointA, TOLERANCE_ZERO) || equal_Vector2(p, linePointB, TOLERANCE_ZERO)) {
			return true;
		}

		Vector2 v1 = p - linePointA;
		Vector2 v2 = linePointB - linePointA;
		// cp is the cross product of AB and AP; beyond the tolerance, P lies off the line through
		// A and B.
		float cp = v2.y * v1.x - v2.x * v1.y;
		
		if (Math.Abs(cp) > TOLERANCE_ZERO) {
			return false;
		}

		float l1 = v1.magnitude;
		float l2 = v2.magnitude;
		// d is the projection of AP on AB. The test needs d > 0, d close to |AP| and d no more
		// than |AB| plus the tolerance. With A at (0,0) and B at (2,0), P at (1,0) passes, while
		// (3,0) and (−1,0) fail. A zero-length segment makes d NaN, so the test fails.
		float d = Vector2.Dot(v1, v2) / l2;

		if (d > 0 && Math.Abs(d - l1) < TOLERANCE_ZERO && d < l2 + TOLERANCE_ZERO) {
			return true;
		}

		return false;
	}

	//线线交叉
	public static CrossType isTwoLineIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2[] intersections)
	{
		// A shared endpoint returns ADJACENT before any crossing or overlap test is made.
		if (equal_Vector2(a, c, TOLERANCE_ZERO) || equal_Vector2(a, d, TOLERANCE_ZERO)) {
			intersections = new Vector2[]{a};
			return CrossType.ADJACENT;
		}

		if (equal_Vector2(b, c, TOLERANCE_ZERO) || equal_Vector2(b, d, TOLERANCE_ZERO)) {
			intersections = new Vector2[]{b};
			return CrossType.ADJACENT;
		}

		Vector2 v1 = b - a;
		Vector2 v2 = d - c;
		Vector2 v3 = c - a;
		float n0 = v1.y * v2.x - v1.x * v2.y;
		
		// Parallel but separate lines fail every isPointInLine call and reach NO_CROSS. For a
		// (0,0), b (4,0), c (2,0) and d (6,0), only c lies on ab and b lies on cd, which gives
		// COLLINEAR with (2,0) and (4,0).
		if (Math.Abs(n0) < TOLERANCE_ZERO) {//共线或不相交
			if (isPointInLine(c, a, b) && isPointInLine(d, a, b)) {
				intersections = new Vector2[]{c, d};
				return CrossType.CONTAINS;
			} else if (isPointInLine(a, c, d) && isPointInLine(b, c, d)) {
				intersections = new Vector2[]{a, b};
				return CrossType.CONTAINS;
			} else if (isPointInLine(c, a, b)) {
				intersections = new Vector2[]{c, isPointInLine(b, c, d) ? b : a};
				return CrossType.COLLINEAR;
			} else if (isPointInLine(d, a, b)) {
				intersections = new Vector2[]{d, isPointInLine(a, c, d) ? a : b};
				return CrossType.COLLINEAR;
			}
			intersections = null;
			return CrossType.NO_CROSS;
		}

		Vector2 intersection = new Vector2();

		// For a (0,0), b (2,2), c (0,2) and d (2,0), n0 is 8, x = 8/8 = 1 and y = −(−8)/8 = 1, so
		// the result is CROSS at (1,1).
		intersection.x = (v1.x * v2.x * v3.y + v1.y * v2.x * a.x - v2.y * v1.x * c.x) / n0;
		intersection.y = -(v1.y * v2.y * v3.x + v1.x * v2.y * a.y - v2.x * v1.y * c.y) / n0;

		if (isPointInLine(intersection, a, b) && isPointInLine(intersection, c, d)) {
			intersections = new Vector2[]{intersection};
			return CrossType.CROSS;
		}

		intersections = null;
		return CrossType.NO_CROSS;
	}

	//讀取XML檔
	public static void xml_load(string filename, ref object obj)
	{
		// obj only supplies the target type, and the object that is read replaces it through ref.
		// A null XmlResolver stops the reader from fetching external resources.
		XmlReader reader = new XmlTextReader(filename) { XmlResolver = null };
		XmlSerializer xs = new XmlSerializer(obj.GetType());
		obj = xs.Deserialize(reader);
		
		reader.Close();
	}

	//儲存XML檔
	public static void xml_save(string filename, object obj)
	{
		XmlTextWriter textWriter = new XmlTextWriter(filename, null);
		XmlSerializer xs = new XmlSerializer(obj.GetType());
		xs.Serialize(textWriter, obj);	//將資料(物件)轉換成XML格式
		
		textWriter.Close();
	}

	public static double GetRateBetweenTwoBorder(double nowValue, double targetValue, double minPercent, double maxPercent)
	{
		// The ratio is clamped to [minPercent/100, maxPercent/100], so 30/20 with bounds 50 and
		// 120 returns 1.2. A 0/0 ratio gives NaN, which fails both comparisons and is returned as
		// it is.
		double Percent = nowValue / targetValue;
		if(Percent < minPercent / 100)
			Percent = minPercent / 100;
		else if(Percent > maxPercent / 100)
			Percent = maxPercent / 100;
		return Percent;	
	}

	public static bool CheckConLogic(double playerValue, double MinValue, double MaxValue, bool CheckZero)
	{
		// Both ends are inclusive. Without CheckZero a bound of 0 means no limit, so −5 with min 0
		// and max 50 passes.
		if(CheckZero)
		{
			if(playerValue < MinValue)
				return false;
			if(playerValue > MaxValue)
				return false;
			return true;
		}
		else
		{
			if(MinValue != 0 && playerValue < MinValue)
				return false;
			if(MaxValue != 0 && playerValue > MaxValue)
				return false;
			return true;
		}
	}

	public static bool CheckTimeLogic(int NowTime, int MinTime, int MaxTime)
	{
		if(MinTime <= MaxTime)	//區間頭尾不相連時
		{
			if(NowTime < MinTime)
				return false;
			if(NowTime > MaxTime)
				return false;
		}
		else
		{
			// A MinTime greater than MaxTime is a wrapping window. With 22 and 3, the times 23 and
			// 1 pass and 10 fails.
			if(NowTime < MinTime && NowTime > MaxTime)
				return false;
		}
		return true;
	}

	public static float arcLength(float angle, float radius)
	{
		// The angle is in degrees, so 90 on radius 2 gives π.
		return angle / 180 * radius * Mathf.PI;
	}
	
	public static Vector2[] posAllotWithSector(int allotNum, float angel, float spacing, float minRadius, float extendLength, out float maxRadius)
	{
		Vector2[] pos = new Vector2[allotNum];
		
		int rest = allotNum;
		minRadius -= extendLength;
		int nowIdx = 0;
		
		// Rings grow outward from minRadius by extendLength. Each ring holds arc length/spacing
		// points, spaced evenly and centered on up. Five points over 90° with spacing 1, radius 2
		// and step 1 go to 30°, 0° and −30°, then ±11.25° at radius 3, so maxRadius is 3.
		do {
			minRadius += extendLength;
			Vector2 nowPos = Vector2.up * minRadius;
			// A ring that is too short gets capacity 0 and places nothing, so the loop moves to a
			// larger ring.
			int maxNumInNowLine = (int)(arcLength(angel, minRadius) / spacing);
			float fixedSpacing = angel / maxNumInNowLine;
			int usingNum = rest > maxNumInNowLine ? maxNumInNowLine : rest;
			float startAngel = fixedSpacing * usingNum * 0.5f - fixedSpacing * 0.5f;
			
			for (int j = 0; j < usingNum; ++j) {
				pos[nowIdx] = vectorRotate(nowPos, startAngel);
				++nowIdx;
				startAngel -= fixedSpacing;
			}
			
			rest -= usingNum;
		} 
		while (rest > 0);
		
		maxRadius = minRadius;
		return pos;
	}

	public static Vector2[] posAllotWithRect(int allotNum, int maxNumOfLine, float spacing, out Vector2 size)
	{
		Vector2[] pos = new Vector2[allotNum];
		size = new Vector2();
		
		// Full rows come first, each centered on x = 0, with y rising by spacing. size spans only
		// the full rows, and maxNumOfLine must be nonzero. Seven points at 3 per row give size
		// (2,1) and put the last point at (0,2).
		int lineNum = allotNum / maxNumOfLine;
		int numOfLastLine = allotNum % maxNumOfLine;
		
		if (lineNum >= 1) {
			size.x = (maxNumOfLine - 1) * spacing;
			size.y = (lineNum - 1) * spacing;
		}
		else {
			size.x = (numOfLastLine - 1) * spacing;
			size.y = 0;
		}
		
		int idx = 0;
		float beginPosX = 0;
		float nowPosY = 0;
		
		for (int i = 0; i < lineNum; ++i) {
			beginPosX = -size.x * 0.5f;
			for (int j = 0; j < maxNumOfLine; ++j) {
				idx = i * maxNumOfLine + j;
				pos[idx].x = beginPosX;
				pos[idx].y = nowPosY;
				beginPosX += spacing;
			}
			nowPosY += spacing;
		}
		
		// idx holds the last slot written, so this step moves it to the first free slot.
		if (idx > 0)
			++idx;
		
		beginPosX = -(numOfLastLine - 1) * spacing * 0.5f;
		for (int k = 0; k < numOfLastLine; ++k) {
			pos[idx + k].x = beginPosX;
			pos[idx + k].y = nowPosY;
			beginPosX += spacing;
		}
		
		return pos;
	}

    //取陣列中隨機1格
	public static T Random<T>(T[] values)
	{
		// Null or empty input gives default(T). The int Range excludes its top value, so every
		// index can be picked.
		if (values == null || values.Length == 0)
			return default(T);

		int rngidx = UnityEngine.Random.Range (0, values.Length);

		return values [rngidx];
	}

    // 區間含 min
    public static float RandomNumberRange(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    // 區間含 min, max
    public static int RandomNumberRange(int min, int max)
    {
        // Unity's int Range excludes max, so adding 1 makes (1, 6) return 1 to 6.
        return UnityEngine.Random.Range(min, max + 1);
    }

	public static int RandomNumberExclusiveZero(int RangeNum)
	{
		int resultNum = UnityEngine.Random.Range(RangeNum * -1, RangeNum);
		// Range gives −N to N−1, and shifting the non-negative values up removes 0, so N = 2
		// yields −2, −1, 1 or 2.
		if(resultNum >= 0)//如果為始終包右閉區間
			resultNum ++; 
		return resultNum;
	}

	/// <summary>
	/// 隨機16進位製的天賦數值(因UI格子配合等級所以調整為以1為單位)
	/// </summary>
	/// <returns>天賦數值</returns>
	public static int RandomAptitude()
	{
		int bottomGetChance = 20;	//最底層(0.5星)機率權重
		int secondGetChance = 70;	//第2層(1星)機率權重
		int thirdGetChance = 10;	//第3層(1.5星)機率權重

		//數值區間
		int bottomLevelMin = 30, bottomLevelMax = 70;
		int secondLevelMin = 70, secondLevelMax = 140;
		int topLevelMin = 140, topLevelMax = 180;

		// The roll runs from 0 to 99. Rolls 0–19 give 30–70, rolls 20–89 give 70–140 and rolls
		// 90–99 give 140–180, with every bound inclusive.
		int reslut = UnityEngine.Random.Range(0, bottomGetChance + secondGetChance + thirdGetChance);
		if(reslut < bottomGetChance)
			return UnityEngine.Random.Range(bottomLevelMin, bottomLevelMax + 1);
		else if(reslut >= bottomGetChance && reslut < bottomGetChance + secondGetChance)
			return UnityEngine.Random.Range(secondLevelMin, secondLevelMax + 1);
		return UnityEngine.Random.Range(topLevelMin, topLevelMax + 1);
	}

	//条件标记，与 TBL_ConditionFunction.FlagMask 一致
	public enum ConFlagMask
	{
		OR_FRONT = 1 << 0,	//子条件(或逻辑)
		NOT = 1 << 1,		//取反判定
	}

	public static bool IsSomeValueInMask(int value, int mask)
	{
		// Every bit of mask must be set in value, and mask 0 always passes; value 3 passes NOT (2)
		// while value 1 fails.
		return (mask == (value & mask));
	}

	public static List<int> RemoveAllZeroFormIntList(List<int> BaseList)
	{
		List<int> ResultList = new List<int>();
		for(int pos = 0; pos < BaseList.Count; ++ pos)
		{
			if(BaseList[pos] != 0)
				ResultList.Add(BaseList[pos]);
		}
		return ResultList;
	}

	/// <summary>
	/// 機率判斷回傳
	/// </summary>
	/// <returns><c>true</c> 表示通過機率判定<c>false</c> .</returns>
	/// <param name="Chance">需要通過的機率數值</param>
	/// <param name="MaxRate">最大機率(例如100%時為100)</param>
	public static bool ChancePass(float Chance, float MaxRate)
	{
		// The roll is 1 to (int)MaxRate and passes at or below Chance, so Chance 30 with MaxRate
		// 100 passes 30 rolls in 100.
		if(UnityEngine.Random.Range(0, (int)MaxRate) + 1 <= Chance)
			return true;
		
		return false;
	}

	public static void SplitNumToMinAndMax(double Num, out double min, out double max)
	{
		// Num packs min·10000 + max, so 1500250 gives 150 and 250, after any fraction is dropped.
		min = (int)Num / 10000;
		max = (int)Num % 10000;
	}

	public static string RankValueReturnStarLevel(float Value)
	{
		// Thresholds are exclusive: 100 gives one star, 100.5 gives two, and 0 or less gives an
		// empty string.
		if(Value > 400f)
			return "★★★★★";
		else if(Value > 300f)
			return "★★★★";
		else if(Value > 200f)
			return "★★★";
		else if(Value > 100f)
			return "★★";
		else if(Value > 0f)
			return "★";
		return string.Empty;
	}

	//若為空字串回傳0
	public static int TryConvertStringToInt(string StrNum)
	{
		if(StrNum == string.Empty)
			return 0;
		return Convert.ToInt32(StrNum);
	}

	public delegate void eventTriggerCallback(BaseEventData d);

	public static void addListenerToEventTrigger(EventTrigger et, eventTriggerCallback call, EventTriggerType type)
	{
		EventTrigger.Entry entry = new EventTrigger.Entry ();
		entry.eventID = type;
		// Each call adds a new entry, so registering twice fires the callback twice.
		entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData> (call)); 

		et.triggers.Add (entry);
	}

	public static int getValueInRange(int value, int min, int max)
	{
		if(value > max)
			value = max;
		else if(value < min)
			value = min;
		return value;
	}

	public static float getValueInRange(float value, float min, float max)
	{
		if(value > max)
			value = max;
		else if(value < min)
			value = min;
		return value;
	}

	public static Vector3 ScreenToUICanvasPoint(Vector3 pos, Vector2 canvasSize)
	{
		// Mapping by screen fraction turns pos (960, 270) on a 1920×1080 screen into (400, 150, 0)
		// on an 800×600 canvas.
		float rateW = pos.x / Screen.width;
		float rateH = pos.y / Screen.height;

		Vector3 cvsPos = canvasSize;
		cvsPos.x *= rateW;
		cvsPos.y *= rateH;

		return cvsPos;
	}

	public static List<T> Intersection<T>(List<T> listA, List<T> listB)
	{
		// LINQ Intersect drops duplicates and keeps the order of listA.
		return listA.Intersect(listB).ToList();
	}

	public static List<T> RandomList<T>(List<T> list)
	{
		var randomList = new List<T>();
		var r = new System.Random();
		foreach (var element in list)
		{
			// Inserting each element at a random place builds a shuffled copy and leaves the input
			// as it is.
			randomList.Insert(r.Next(randomList.Count + 1), element);
		}
		return randomList;
	}

	public static void setColor(Color clr, GameObject go)
	{
		Image[] images = go.GetComponentsInChildren<Image>();
		foreach(Image img in images) {
			img.color = clr;
		}
	}

	public static void setAlpha(float a, GameObject go)
	{
		Image[] images = go.GetComponentsInChildren<Image>();
		// Only alpha changes, and each Image and Text keeps its RGB.
		foreach(Image img in images) {
			Color clr = img.color;
			clr.a = a;
			img.color = clr;
		}
		
		Text[] texts = go.GetComponentsInChildren<Text>();
		foreach(Text txt in texts) {
			Color clr = txt.color;
			clr.a = a;
			txt.color = clr;
		}
	}
	
	public static byte[] readBytes(string filename)
	{
		if(!FileExists(filename))
			return null;
		
		byte[] result;
		WWW www = new WWW(filename);
		// This loop spins until the load finishes, so the caller is blocked.
		while (!www.isDone) {}	//等下载完成
		result = www.bytes;
		www.Dispose();
		return result;		
	}

	public static bool FileExists(string filename)
	{
		return true;
	}
}
