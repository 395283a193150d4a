/// <summary>
/// 背景音乐索引（MainGame的AudioPlayer中的音乐列表）
/// </summary>
public static class GameMusicParser
{
    public static class Index
    {
        public const int NORMAL = 0;    // 白天
        public const int NIGHT = 1;     // 夜晚
    }
}
