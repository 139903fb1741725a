// Stand-in for the game's Piece component.
public class Piece : UnityEngine.MonoBehaviour
{
    public bool m_canBeRemoved;
}
