using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BulletEngine;

namespace ShootingRange
{
  public class TargetRange
  {
    private List<Target> m_Targets = new List<Target>();

    public TargetRange()
    {
    }

    public void AddTarget(Target t)
    {
      if (!m_Targets.Contains(t))
        m_Targets.Add(t);
    }

    public void RemoveTarget(Target t)
    {
      m_Targets.Remove(t);
    }

    public void RemoveAllTargets()
    {
      m_Targets.Clear();
    }

    /// <summary>
    /// Find the nearest projectile intersection.
    /// </summary>
    /// <param name="hitTarget">Closest target that was hit, or null if none.</param>
    /// <param name="hitPoint">Collision point on hit target or (valid if target is not null)
    /// or the endPt given in the arguments (invalid if no target was hit).</param>
    /// <returns>True if any target was hit.</returns>
    public bool TestProjectileCollision(Vector3 startPt, Vector3 endPt, out Target hitTarget, out Vector3 hitPoint)
    {
      hitTarget = null;
      hitPoint = endPt;
      Vector3 tempHitPoint;
      foreach (Target t in m_Targets)
      {
        if (t.Visible && t.LineIntersect(startPt, endPt, out tempHitPoint))
        {
          Vector3 hitOffset = tempHitPoint - startPt;
          if (hitOffset.LengthSquared() < (hitPoint - startPt).LengthSquared())
          {
            hitPoint = tempHitPoint;
            hitTarget = t;
          }
        }
      }

      if (null != hitTarget)
        return true;
      return false;
    }
  }
}
