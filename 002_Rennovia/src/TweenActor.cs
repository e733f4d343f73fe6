/*
 * Draws a limb-based actor and steps through a list of tween animations. Limbs are held in two
 * lists: limbList, sorted for drawing, and updateLimbs, sorted for updating. Parent links between
 * limbs are rebuilt from stored names after import. Update advances the limbs, then the
 * attachments between limbs, then the current animation unless an intermediate animation is
 * running. Position, origin, scale, rotation and facing feed the World matrix, and the Pos,
 * Origin, Scale and Rotation setters mark the actor changed until Update clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
    public class TweenActor : Layer
    {
        protected List<Limb> limbList;
        protected List<Limb> updateLimbs;
        protected List<TweenAnimation> animList;
        protected TransformableObject transformable;
        protected TweenAnimation intermediateAnim;
        /// <summary>
        /// Translation applied after the X mirror when faceRight is false.
        /// </summary>
        protected Vector3 faceLeftDev;

        protected int currentAnim;

        protected bool faceRight;

        /// <summary>
        /// While this is true, the current animation is not advanced; Update clears it once
        /// intermediateAnim reports Finished.
        /// </summary>
        protected bool inIntermediate;

        protected List<Attachment> attachment;

        public override Vector2 Pos
        {
            get { return transformable.Pos; }
            set {
                transformable.Pos = value;
                isChanged = true;
            }
        }

        public Vector3 Origin
        {
            get { return transformable.Origin; }
            set
            {
                transformable.Origin = value;
                isChanged = true;
            }
        }

        public Vector2 Scale
        {
            get { return transformable.Scale; }
            set
            {
                transformable.Scale = value;
                isChanged = true;
            }
        }

        public Vector3 Rotation
        {
            get { return transformable.Rotation3D; }
            set
            {
                transformable.Rotation3D = value;
                isChanged = true;
            }
        }

        public TweenAnimation CurrentAnim
        {
            // Neither this getter nor CurrentAnimIndex checks the range, so currentAnim must index
            // an existing animation. After importing XML with no TweenAnimation elements the list
            // is empty, and this throws.
            get { return animList[currentAnim]; }
        }

        public int CurrentAnimIndex
        {
            get { return currentAnim; }
            set
            {
                currentAnim = value;
            }
        }

        public List<TweenAnimation> Anims
        {
            get { return animList; }
        }

        public List<Limb> Limbs
        {
            get { return limbList; }
        }

        public bool FaceRight
        {
            get { return faceRight; }
            set { faceRight = value; }
        }

        public Matrix World
        {
            get { 
                // In XNA row-vector order, transformable.World applies first, then the facing
                // Transform, then the translation by FinalPos.
                return 
                    transformable.World * Transform * 
                    Matrix.CreateTranslation(FinalPos);
            }
        }

        public int NumAnims
        {
            get { return animList.Count; }
            set
            {
                int prevVal = NumAnims;

                // Grows or shrinks from the end: going from 3 to 5 adds indices 3 and 4, and going
                // from 5 to 2 removes indices 4, 3 and then 2.
                if (value > NumAnims)
                {
                    for (int i = prevVal; i < value; i++)
                        animList.Add(new TweenAnimation(this));
                }

                if (value < NumAnims)
                {
                    for (int i = prevVal - 1; i > value - 1; i--)
                        animList.RemoveAt(i);
                }
            }
        }

        public Matrix Transform
        {
            get { 
                // Facing left mirrors X, shifts by faceLeftDev and then applies the stored
                // transform. The setter writes only the stored transform, so the mirror is never
                // stored.
                if (!faceRight)
                    return 
                    Matrix.CreateScale(-1, 1, 1) * Matrix.CreateTranslation(faceLeftDev)
                        * transformable.Transform;
                else
                    return transformable.Transform;
            }
            set { transformable.Transform = value; }
        }

        public Vector3 FaceLeftDev
        {
            get { return faceLeftDev; }
            set { faceLeftDev = value; }
        }

        public TweenActor(SceneManager graphicsManager, Vector3 parallax, Camera cam, int layerDepth, string layerName)
            : base(graphicsManager, parallax, cam, layerDepth, layerName)
        {
            limbList = new List<Limb>();
            animList = new List<TweenAnimation>();
            transformable = new TransformableObject();
            currentAnim = 0;
            inIntermediate = false;
            faceRight = true;
            isChanged = true;

            // Starts with one empty animation so that CurrentAnim at index 0 is valid before any
            // import.
            animList.Add(new TweenAnimation(this));
            intermediateAnim = new TweenAnimation(this);
            attachment = new List<Attachment>();
            updateLimbs = new List<Limb>();

            transformable.Transform = Matrix.Identity;
            Initialize();
        }

        protected override void Initialize()
        {
            base.Initialize();

        }

        public void AddAttachment(Limb sourceLimb, Limb attachmentLimb,
            LineDir sourceLine, LineDir attachedLine)
        {
            attachment.Add(new Attachment(sourceLimb, sourceLine, attachmentLimb, attachedLine));
        }

        protected void SetLimbParentsFromNames()
        {
            Limb lParent;
            foreach (Limb l in limbList)
            {
                // A limb whose parent name matches no limb keeps its current parent. updateLimbs
                // is re-sorted after each limb so that UpdateLimbSort sees the new parent links.
                lParent = FindLimb(l.ParentName);
                if (lParent != null)
                    l.ParentLimb = lParent;

                updateLimbs.Sort(Limb.UpdateLimbSort);
            }
        }

        public void SetAnimation(int index)
        {
            currentAnim = index;
            // Reversed animations start at the last frame's time and play back toward 0; others
            // start at 0.
            CurrentAnim.SetTime((CurrentAnim.Reverse) ?
                                    CurrentAnim.FrameList[CurrentAnim.NumFrames - 1].FrameTime :
                                    0);
        }

        public void AddLimb(Limb limb)
        {
            // New limbs join both lists, and every animation rebuilds its tween tiles so that its
            // frames account for the new limb.
            limbList.Add(limb);
            updateLimbs.Add(limb);
            limbList.Sort(Limb.DrawLimbSort);

            foreach (TweenAnimation ta in animList)
                ta.RecreateTweenTiles();
        }

        public void RemoveLimb(Limb limb)
        {
            // Children of the removed limb are re-parented to its own parent, so the chain stays
            // connected.
            foreach (Limb l in limbList)
                if (l.ParentLimb == limb)
                    l.ParentLimb = limb.ParentLimb;

            foreach (TweenAnimation a in Anims)
                foreach (TweenFrame f in a.FrameList)
                    for (int i = f.TweenTiles.Count - 1; i > -1; i--)
                        if (f.TweenTiles[i].SourceLimb == limb)
                            f.TweenTiles.RemoveAt(i);
                    

            limbList.Remove(limb);
        }

        public void UnattachLimb(Limb l)
        {
            if (l.ParentLimb == null)
                return;

            l.ParentLimb = null;
        }

        public void SortLimbs()
        {
            limbList.Sort(Limb.DrawLimbSort);
            // Only the current animation's frames are re-sorted.
            foreach (TweenFrame f in CurrentAnim.FrameList)
                f.TweenTiles.Sort(TweenLimbInfo.TweenTileInfoSort);
            updateLimbs.Sort(Limb.UpdateLimbSort);
        }

        public override void Update()
        {
            base.Update();

            // Limbs update in updateLimbs order, and only those whose ParentActor is this actor.
            foreach (Limb l in updateLimbs)
                if (l.ParentActor == this)
                l.Update(this.timeDelta);

            

            foreach (Attachment a in attachment)
                a.Update();

            isChanged = false;

                if (inIntermediate)
                {
                    if (intermediateAnim.Finished)
                    {
                        inIntermediate = false;
                    }
                }
                else
                {
                    if (!CurrentAnim.Finished)
                        CurrentAnim.Update();
                }
        }

        protected override void PrepareRendering()
        {
            // The camera's world is reset to identity before shader values are set.
            camera.World = Matrix.Identity;

            SetShaderValues();
            camera.Parallax = parallax;
            camera.Update();

            sceneManager.ChangeBlendMode(this.blendMode);
            sceneManager.Graphics.SetVertexBuffer(null);
            shader.Update();
        }

        public override void Draw()
        {
            if (!visible)
                return;

            PrepareRendering();
            foreach (Limb l in limbList)
                l.Draw();
        }

        public Limb FindLimb(string name)
        {
            foreach (Limb l in limbList)
            {
                // Compares case-insensitively under the current culture and returns the first
                // match, or null when none matches.
                if (l.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    return l;
            }

            return null;
        }

        public List<Texture2D> GetTextures()
        {
            List<Texture2D> tList = new List<Texture2D>();
            foreach (Limb l in limbList)
            {
                // Contains compares by reference, so each texture appears once, in the order limbs
                // first use it.
                if (!tList.Contains(l.Texture))
                    tList.Add(l.Texture);
            }

            return tList;
        }

        public override void Import(XElement node)
        {
            XElement source = node;

            bool isEditor = TweenAnimation.IsEditor;
            // Editor mode is switched off while loading, and the previous value is restored at the
            // end.
            TweenAnimation.IsEditor = false;

            IEnumerable<XElement> limbs = node.Descendants("Limb");
            foreach (XElement l in limbs)
            {
                Limb newLimb = new Limb(sceneManager, this, null, null, new Vector2(0, 0), new Vector3(0, 0, 0), new Vector2(1, 1), new Rectangle(0, 0, 32, 32));
                // Default name built from the actor name and the current limb count, so the second
                // limb of an actor named A becomes A_Limb1. The limb's Import may replace it.
                newLimb.Name = name + "_Limb" + limbList.Count;
                newLimb.Import(l);
                AddLimb(newLimb);
            }
            // Parents are linked only after every limb exists, since a child can appear in the XML
            // before its parent.
            SetLimbParentsFromNames();

            // Loaded animations replace the existing ones, including the default created in the
            // constructor.
            animList.Clear();
            IEnumerable<XElement> anim = source.Descendants("TweenAnimation");

            TweenAnimation newAnim;

            foreach (XElement a in anim)
            {
                newAnim = new TweenAnimation(this);
                newAnim.Import(a);
                animList.Add(newAnim);
            }

            TweenAnimation.IsEditor = isEditor;
        }

        public override void Export(XmlWriter writer)
        {
            writer.WriteStartElement("TweenActor");

            // Writes Name, then all limbs, then all animations, which are the elements Import
            // reads back.
            writer.WriteElementString("Name", name);

            foreach (Limb l in limbList)
                l.Export(writer);

            foreach (TweenAnimation a in animList)
                a.Export(writer);

            writer.WriteEndElement();
        }

        public override void Dispose()
        {
            // The actor is removed from the scene manager before base disposal runs.
            sceneManager.RemoveLayer(this);
            base.Dispose();
        }
    }
}
