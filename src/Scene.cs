/*
 * Base for game scenes. EnterScene and ExitScene add optional logging around virtual hooks, and
 * exiting also destroys the scene's object.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Scene : MonoBehaviour
{
    public virtual void OnEnterScene()
    {
    }

    public virtual void OnExitScene()
    {
    }

    public void EnterScene(bool shouldLog)
    {
        if (shouldLog)
        {
            Debug.Log($"Entering scene: {name}");
        }
        OnEnterScene();
    }

    public void ExitScene(bool shouldLog)
    {
        if (shouldLog)
        {
            Debug.Log($"Exiting scene: {name}");
        }
        OnExitScene();
        // Runs after OnExitScene, so subclasses can still unsubscribe while the object exists. The
        // destruction happens at once rather than at frame end.
        DestroyImmediate(gameObject);
    }
}
