// Stand-in for the part of the Unity player that runs a scene: the frame loop with its lifecycle
// calls (Awake, Start, Update, LateUpdate, coroutines), the Input state and the end-of-frame
// destroys. The host program and the tests drive it through the public calls below.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frame;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float resumeAt;
            public int lastFrame;
        }

        /// <summary>
        /// One frame: network messages, Start for new scripts, Update, coroutines, LateUpdate, then
        /// the destroys asked for during the frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Mirror.NetworkLoop.EarlyUpdate();

            List<MonoBehaviour> behaviours = Scripts();
            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.started))
            {
                if (Running(behaviour))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            Send(behaviours.Where(behaviour => behaviour.started), "Update");
            foreach (Routine routine in routines.ToArray())
            {
                bool stopped = routine.owner.gameObject.destroyed || !routine.owner.gameObject.activeInHierarchy;
                if (stopped || (routine.lastFrame < frame && Time.time >= routine.resumeAt && !Step(routine)))
                {
                    routines.Remove(routine);
                }
            }
            Send(behaviours.Where(behaviour => behaviour.started), "LateUpdate");

            foreach (GameObject gameObject in pendingDestroy.ToArray())
            {
                if (gameObject.transform.parent == null)
                {
                    roots.Remove(gameObject);
                }
                else
                {
                    gameObject.transform.parent.children.Remove(gameObject.transform);
                }
                MarkDestroyed(gameObject);
            }
            pendingDestroy.Clear();
            Input.Set(false, 0f, 0f, 0f);
        }

        /// <summary>
        /// The Input state read during the next frame; it is cleared after that frame.
        /// </summary>
        public static void SetInput(bool middleButton, float mouseX, float mouseY, float scrollWheel)
        {
            Input.Set(middleButton, mouseX, mouseY, scrollWheel);
        }

        /// <summary>
        /// Removes every root object but the ones kept, as a scene load does.
        /// </summary>
        public static void ClearScene(params GameObject[] keep)
        {
            foreach (GameObject gameObject in roots.Where(root => !keep.Contains(root)).ToArray())
            {
                roots.Remove(gameObject);
                MarkDestroyed(gameObject);
            }
            pendingDestroy.Clear();
            routines.RemoveAll(routine => routine.owner.gameObject.destroyed);
        }

        /// <summary>
        /// Sends OnApplicationQuit to the scripts of the scene, as Unity does when the game ends.
        /// </summary>
        public static void Quit()
        {
            Send(Scripts(), "OnApplicationQuit");
        }

        static List<MonoBehaviour> Scripts()
        {
            return ActiveObjects().SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>
        /// The objects active in the hierarchy, depth first in child order.
        /// </summary>
        public static IEnumerable<GameObject> ActiveObjects()
        {
            Stack<GameObject> open = new Stack<GameObject>(roots.Where(root => root.activeSelf).Reverse());
            while (open.Count > 0)
            {
                GameObject gameObject = open.Pop();
                yield return gameObject;
                foreach (Transform child in Enumerable.Reverse(gameObject.transform.children).Where(child => child.gameObject.activeSelf))
                {
                    open.Push(child.gameObject);
                }
            }
        }

        internal static void Awake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            Routine routine = new Routine { owner = owner, steps = steps };
            if (Step(routine))
            {
                routines.Add(routine);
            }
        }

        /// <summary>
        /// Runs the coroutine to its next yield; false when it has ended.
        /// </summary>
        static bool Step(Routine routine)
        {
            try
            {
                if (!routine.steps.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            routine.lastFrame = frame;
            routine.resumeAt = routine.steps.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            return true;
        }

        static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (Transform child in gameObject.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        static bool Running(MonoBehaviour behaviour)
        {
            return behaviour.enabled && !behaviour.gameObject.destroyed && behaviour.gameObject.activeInHierarchy;
        }

        static void Send(IEnumerable<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToList())
            {
                if (Running(behaviour))
                {
                    Call(behaviour, message);
                }
            }
        }

        /// <summary>
        /// Calls the script's own method of that name, public or private, if it has one; an
        /// exception is logged and the frame goes on, as in Unity.
        /// </summary>
        static void Call(MonoBehaviour behaviour, string message)
        {
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(behaviour, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }
    }
}
