using System;
using System.IO;
using UnityPlayer;

// A game of its own for a test: the host in a fresh AppDomain (the game keeps its state in statics),
// with a save folder of its own.
public sealed class Game : IDisposable
{
    readonly AppDomain m_domain;
    readonly Host m_host;
    readonly bool m_ownFolder;
    public readonly string saveFolder;

    Game(string scene, string folder)
    {
        // Only a folder made here is deleted in Dispose; a folder passed in is kept for the next
        // game.
        m_ownFolder = folder == null;
        saveFolder = folder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(saveFolder);
        // The same base directory lets the new domain load the game's and the test's assemblies.
        m_domain = AppDomain.CreateDomain("game", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
        // Calls on m_host cross into the game's domain, so its statics are the game's own.
        m_host = (Host)m_domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
        eval(() => UnityEngine.Random.seed = 1); // the same chances in every run
        if (scene != null) m_host.start(scene, saveFolder);
    }

    // The scene started as the host starts it; a folder given keeps the saves of an earlier game.
    public static Game start(string scene = "Main", string saveFolder = null)
    {
        return new Game(scene, saveFolder);
    }

    // A new game from the title, without its narration and its guide.
    public static Game newGame()
    {
        Game game = start();
        // The lambda returns 0 only because eval needs a result.
        game.eval(() => { MainGame.instance.OnOffTextList = false; MainGame.instance.setNewGameGuideEnabled(false); return 0; });
        game.run("click NewGame", "wait 0.5");
        return game;
    }

    // No scene: only the game's code, for tests of its parts.
    public static Game bare()
    {
        return new Game(null, null);
    }

    // The scene started in a game made bare, after code of the test ran in it (to listen to the log, say).
    public void startScene(string scene = "Main")
    {
        m_host.start(scene, saveFolder);
    }

    public string run(params string[] commands)
    {
        string output = "";
        foreach (string c in commands) output += m_host.run(c);
        return output;
    }

    public bool quit { get { return m_host.quit; } }

    // Runs code inside the game; it must not capture variables, and its result must be serializable.
    public T eval<T>(Func<T> code)
    {
        return (T)m_host.invoke(code, new object[0]);
    }

    public T eval<A, T>(Func<A, T> code, A arg)
    {
        return (T)m_host.invoke(code, new object[] { arg });
    }

    public void Dispose()
    {
        // A game that has already ended, as after Exit, must still be unloaded, so a failing quit
        // is ignored.
        try { m_host.run("quit"); } catch (Exception) { }
        // Unloading the domain drops all of the game's static state.
        AppDomain.Unload(m_domain);
        if (m_ownFolder) Directory.Delete(saveFolder, true);
    }
}
