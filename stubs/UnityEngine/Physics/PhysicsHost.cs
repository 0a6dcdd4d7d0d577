// Stand-in for the physics engine's trigger step: sends OnTriggerEnter/OnTriggerExit once a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// After Update/LateUpdate, pairs each live trigger with each overlapping body collider (a
    /// CharacterController, or a collider under a Rigidbody) and sends enter/exit messages to both objects.
    /// </summary>
    internal static class PhysicsHost
    {
        static List<(Collider trigger, Collider body)> _touching = new List<(Collider trigger, Collider body)>();

        /// <summary>
        /// Unity checks triggers in its fixed physics step and also sends OnTriggerStay; here pairs
        /// are checked once a frame, after Update and LateUpdate, and only enter and exit are sent.
        /// </summary>
        internal static void AfterUpdate()
        {
            var triggers = new List<Collider>();
            var bodies = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.IsLive)
                    continue;
                // Triggers never join the bodies list, so two triggers never pair here, unlike
                // Unity, where a trigger with a Rigidbody reports other triggers.
                if (c.isTrigger)
                    triggers.Add(c);
                else if (c is CharacterController || c.GetComponentInParent<Rigidbody>() != null)
                    bodies.Add(c);
            }

            var now = new List<(Collider trigger, Collider body)>();
            foreach (Collider t in triggers)
            {
                if (!t.TryGetShape(out PhysicsShape triggerShape))
                    continue;
                foreach (Collider b in bodies)
                {
                    if (b.gameObject != t.gameObject && !Physics.LayersIgnored(t.gameObject.layer, b.gameObject.layer) &&
                        b.TryGetShape(out PhysicsShape bodyShape) && triggerShape.Overlaps(bodyShape))
                        now.Add((t, b));
                }
            }

            List<(Collider trigger, Collider body)> before = _touching;
            _touching = now;
            foreach (var pair in before)
            {
                if (!Contains(now, pair))
                    Send("OnTriggerExit", pair.trigger, pair.body);
            }
            foreach (var pair in now)
            {
                if (!Contains(before, pair))
                    Send("OnTriggerEnter", pair.trigger, pair.body);
            }
        }

        static bool Contains(List<(Collider trigger, Collider body)> list, (Collider trigger, Collider body) pair) =>
            list.Exists(p => ReferenceEquals(p.trigger, pair.trigger) && ReferenceEquals(p.body, pair.body));

        static void Send(string message, Collider trigger, Collider body)
        {
            if (trigger != null && trigger.gameObject.activeInHierarchy)
                trigger.gameObject.SendMessageInternal(message, body);
            if (body != null && body.gameObject.activeInHierarchy)
                body.gameObject.SendMessageInternal(message, trigger);
        }
    }
}
