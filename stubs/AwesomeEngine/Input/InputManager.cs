// Stand-in for AwesomeEngine's input manager: the scene's input settings holder the game subclasses.
using AwesomeEngine.Core.Managers;

namespace AwesomeEngine.Input
{
    public class InputManager : Manager<InputManager>
    {
    }
}
