/*
 * Switches between whole-scene prefabs (title, lobby, game), keeping one live Scene component and
 * its type at a time. OnEnable waits until the input and stage singletons exist and then starts
 * the default scene. StartSceneCoroutine fades to full if an AnimationManager exists, exits the
 * old scene, waits a frame, resets the camera, instantiates the matching prefab, enters it, raises
 * OnSceneChanged and fades back in. CreateInActiveScene parents spawned objects under the current
 * stage during GAME and under the scene root otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using NaughtyAttributes;

public class SceneManager : Singleton<SceneManager> {
    public enum SceneType { INVALID, TITLE, LOBBY, GAME }
    [Serializable]
    public struct NamedScene { public SceneType Type; public GameObject Prefab; }

    [Header("Debug")]
    [SerializeField] private SceneType m_defaultSceneType;
    public bool m_shouldLogSceneChanges;

    public float m_sceneTransitionFade;
    /// <summary>
    /// Lookup takes the first entry whose Type matches, so later duplicates of a type are never
    /// used.
    /// </summary>
    public List<NamedScene> m_scenes;

    private Scene m_currentScene;
    /// <summary>
    /// Starts as INVALID, the enum's default, so the first OnSceneChanged reports INVALID as the
    /// last type.
    /// </summary>
    private SceneType m_currentSceneType;

    public delegate void SceneChangedHandler(SceneType lastSceneType, SceneType newSceneType);
    public event SceneChangedHandler OnSceneChanged;

    private void Awake() {
        if (!Register(this)) {
            Destroy(gameObject);
            return;
        }
    }

    private void OnEnable() {
        StartCoroutine(LoadDefaultSceneWhenReady());
    }

    private IEnumerator LoadDefaultSceneWhenReady() {
        // Polls once per frame, because Unity does not fix the Awake order across objects and both
        // singletons may still be unregistered here.
        while (Singleton<PlayerInputManager>.Get() == null ||
            Singleton<StageManager>.Get() == null) {
            yield return null;
        }

        StartScene(m_defaultSceneType);
    }

    private IEnumerator StartSceneCoroutine(SceneType sceneType) {
        if (Singleton<AnimationManager>.Get() != null) {
            Singleton<AnimationManager>.Get().SetPostProcessFade(AnimationManager.MaxFade);
        }

        int targetSceneIndex = m_scenes.FindIndex((NamedScene scene) => { return scene.Type == sceneType; });
        // A missing type logs and stops before anything is exited, so the current scene stays in
        // place.
        if (targetSceneIndex < 0) {
            Debug.LogWarning("SceneManager: Can't find scene of type " + sceneType.ToString());
            yield break;
        }

        if (m_currentScene != null) {
            m_currentScene.ExitScene(m_shouldLogSceneChanges);
        }

        yield return null;

        Singleton<MainCamera>.Get().Reset();

        GameObject newScene = Instantiate(m_scenes[targetSceneIndex].Prefab, Vector3.zero, Quaternion.identity);
        if (newScene == null) {
            Debug.LogWarning("SceneManager: Can't create scene prefab for type " + sceneType.ToString());
            yield break;
        }

        Scene newSceneComponent = newScene.GetComponent<Scene>();
        if (newSceneComponent == null) {
            Debug.LogWarning("SceneManager: Scene prefab is missing a Scene script: " + newScene.name);
            Destroy(newScene);
            yield break;
        }

        // The old type is captured before being overwritten, so leaving TITLE for GAME invokes
        // handlers with (TITLE, GAME).
        SceneType lastSceneType = m_currentSceneType;

        m_currentSceneType = sceneType;
        m_currentScene = newSceneComponent;

        // The new scene is entered before OnSceneChanged fires, so listeners already find it as
        // the current scene.
        m_currentScene.EnterScene(m_shouldLogSceneChanges);

        OnSceneChanged?.Invoke(lastSceneType, m_currentSceneType);

        // m_sceneTransitionFade is passed with target 0 to bring the view back from the full fade
        // set at the start.
        Singleton<AnimationManager>.Get().FadeTo(0, m_sceneTransitionFade);
    }

    private IEnumerator TransitionToSceneCoroutine(SceneType sceneType) {
        // At timeScale 0 a scaled wait would never end, so the realtime wait still lets 0.2 real
        // seconds pass before time resumes and the scene starts.
        Time.timeScale = 0f;
        yield return new WaitForSecondsRealtime(0.2f);
        Time.timeScale = 1f;
        SceneManager.Get().StartScene(sceneType);
    }

    /// <summary>
    /// The NaughtyAttributes Button draws an inspector button that is only enabled in Play mode.
    /// </summary>
    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void GoToDefaultScene() {
        StartScene(m_defaultSceneType);
    }

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void GoToTitleScene() {
        StartScene(SceneType.TITLE);
    }

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void GoToGameScene() {
        StartScene(SceneType.GAME);
    }

    public void StartScene(SceneType sceneType) {
        // Returns before the switch is complete: the old scene exits right away, but the new one
        // is built no earlier than the next frame because of the coroutine's yield.
        StartCoroutine(StartSceneCoroutine(sceneType));
    }

    public void TransitionToScene(SceneType sceneType) {
        StartCoroutine(TransitionToSceneCoroutine(sceneType));
    }

    public GameObject CreateInActiveScene(GameObject prefab, Vector3 position) {
        if (prefab == null) {
            Debug.LogWarning("SceneManager: Attempted to add null object to active scene.");
            return null;
        }

        if (m_currentScene == null) {
            Debug.LogWarning("SceneManager: Attempting to instantiate " + prefab.name + " but no active scene found, aborting.");
            return null;
        }

        Stage currentStage = Singleton<StageManager>.Get().GetCurrentStage();
        // In GAME with a stage present, objects become children of the stage, so destroying that
        // stage in StageManager also removes them.
        Transform sceneTransform = m_currentSceneType == SceneType.GAME && currentStage != null ? currentStage.gameObject.transform : m_currentScene.transform;

        GameObject newObject = Instantiate(prefab, position, Quaternion.identity);
        // Setting parent keeps the world position, so the object stays at the given position under
        // its new parent.
        newObject.transform.parent = sceneTransform;
        return newObject;
    }
}
