// Stand-in for Feel (MoreMountains.Feedbacks): a player plays its active feedbacks; each feedback only counts its plays.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        [SerializeReference] public List<MMF_Feedback> FeedbacksList = new List<MMF_Feedback>();
        public int playCount; // stand-in: how many times PlayFeedbacks ran

        public void PlayFeedbacks()
        {
            playCount++;
            foreach (var f in FeedbacksList) if (f.Active) f.Play(transform.position);
        }
        public T GetFeedbackOfType<T>() where T : MMF_Feedback => FeedbacksList.OfType<T>().FirstOrDefault();
    }

    [Serializable]
    public class MMF_Feedback
    {
        public bool Active = true;
        public int playCount; // stand-in: how many times it played
        public virtual void Play(Vector3 position, float feedbacksIntensity = 1) => playCount++;
    }

    [Serializable]
    public class MMF_ParticlesInstantiation : MMF_Feedback
    {
        public Vector3 TargetWorldPosition;
        public Transform InstantiateParticlesPosition;
    }
}
