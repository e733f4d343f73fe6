/*
 * Groups several CustomParticleSystem layers built from one XML block, so callers can show, move,
 * re-depth, re-parallax or change gravity on them together. Import creates one system per
 * ParticleSystem element and registers each with the scene manager of the owning ObjectLayer.
 * AddToScene, RemoveFromScene and Dispose then add, remove or dispose those same layers. The
 * getters of the All properties read the first system only, so they need at least one system.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Schema;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class ParticleGroup
    {
		protected ObjectLayer objectLayer;
		protected List<CustomParticleSystem> particles;

		// Get / Set
		protected Camera camera { get { return objectLayer.LayerCamera; } }
		/// <summary>
		/// The camera and scene manager are read from the owning layer on each access.
		/// </summary>
		protected SceneManager sceneManager { get { return objectLayer.SceneManager; } }

		// Properties like position that will be applied to all real particle systems
		public List<CustomParticleSystem> Particles { get { return particles; } }
		public int NumParticles { get { return particles.Count; } }
		public bool AllVisible
		{
			get { return particles[0].Visible; }
			set
			{
				for (int i = 0; i < particles.Count; ++i )
				{
					particles[i].Visible = value;
				}
			}
		}
		public bool AllAutoAdding
		{
			get { return particles[0].AutoAdding; }
			set
			{
				if (NumParticles == 1)
				{
					particles[0].AutoAdding = value;
					return;
				}
				for (int i = 0; i < particles.Count; ++i)
				{
					particles[i].AutoAdding = value;
				}
			}
		}
		/// <summary>
		/// Returns the smallest depth; with no systems it returns int.MaxValue.
		/// </summary>
		public int LowestDepth
		{
			get 
			{
				if (NumParticles == 1)
				{
					return particles[0].Depth;
				}
				int min = int.MaxValue;
				for (int i = 0; i < particles.Count; ++i)
				{
					if (particles[i].Depth < min)
					{
						min = particles[i].Depth;
					}
				}
				return min;
			}
			// Shifts every system by the same amount, so their relative order is kept: depths 3
			// and 5 set to 10 become 10 and 12.
			set 
			{
				if (NumParticles == 1)
				{
					particles[0].Depth = value;
					return;
				}
				int curLow = LowestDepth;
				int addVal = value - curLow;
				for (int i = 0; i < particles.Count; ++i)
				{
					particles[i].Depth += addVal;
				}
			}
		}
		/// <summary>
		/// Gives every system the same position, unlike AddPos, which offsets each one.
		/// </summary>
		public Vector2 AllPos
		{
			get { return particles[0].Pos; }
			set
			{
				if (NumParticles == 1)
				{
					particles[0].Pos = value;
					return;
				}
				for (int i = 0; i < particles.Count; ++i)
				{
					particles[i].Pos = value;
				}
			}
		}
		public Vector3 AllParallax
		{
			get { return particles[0].Parallax; }
			set
			{
				if (NumParticles == 1)
				{
					particles[0].Parallax = value;
					return;
				}
				for (int i = 0; i < particles.Count; ++i)
				{
					particles[i].Parallax = value;
				}
			}
		}

		public ParticleGroup(ObjectLayer objLayer)
		{
			objectLayer = objLayer;

			particles = new List<CustomParticleSystem>();
		}		
		
		/// <summary>
		/// Clears the current list and builds one system per ParticleSystem element, named
		/// ParticleGroupPart0, ParticleGroupPart1 and so on. Each is created with zero parallax and
		/// depth 0, then given its element to import.
		/// </summary>
		public void Import(XElement node)
		{
			// Get all the particles of this group - make a new actual particle system for each particle.
			IEnumerable<XElement> partGroupDescs = node.Descendants("ParticleSystem");
			particles.Clear();
			int i = 0;
			foreach (XElement partNode in partGroupDescs)
			{
				CustomParticleSystem newParticleSystem = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 0, "ParticleGroupPart" + i);
				newParticleSystem.Import(partNode);
				// Must add the particle system to the scene as well.
				sceneManager.AddLayer(newParticleSystem);
				particles.Add(newParticleSystem);
				++i;
			}
		}

		public void AddToScene()
		{
			for (int i = 0; i < particles.Count; ++i)
			{
				sceneManager.AddLayer(particles[i]);
			}
		}

		public void RemoveFromScene()
		{
			for (int i = 0; i < particles.Count; ++i)
			{
				sceneManager.RemoveLayer(particles[i]);
			}
		}

		/// <summary>
		/// Removes and disposes each layer through the scene manager; the list itself is left
		/// unchanged.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < particles.Count; ++i )
			{
				sceneManager.RemoveAndDisposeLayer(particles[i]);
			}
		}

		public void SetGravity(Vector3 gravity)
		{
			for (int i = 0; i < particles.Count; ++i)
			{
				particles[i].Settings.Gravity = gravity;
			}
		}
		
		/// <summary>
		/// Sets X to the absolute value of X times grav, keeps Y and sets Z to 0. With X at -3,
		/// grav -1 gives -3 and grav 1 gives 3.
		/// </summary>
		public void GravityXMultiplyAbsolute(float grav)
		{
			for (int i = 0; i < particles.Count; ++i)
			{
				particles[i].Settings.Gravity = new Vector3(Math.Abs(particles[i].Settings.Gravity.X) * grav, particles[i].Settings.Gravity.Y, 0.0f);
			}
		}
		
		public void AddPos(Vector2 pos)
		{
			for (int i = 0; i < particles.Count; ++i)
			{
				particles[i].Pos += pos;
			}
		}
    }
}
