/// <summary>
/// Exposes the Npc passed at construction as the base ActionController's character property.
/// </summary>
public class NpcActionController:ActionController
{
    Npc m_character;

    public NpcActionController(Npc character)
    {
        m_character = character;
    }

    protected override Character character { get { return m_character; } }
}
