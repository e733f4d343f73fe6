/*
 * Records animation keyframes for a limbed actor. TweenLimbInfo snapshots one limb's position,
 * rotation, scale and animation index. TweenFrame holds one such snapshot per limb of its owning
 * TweenActor, tagged with a frame time. Frames can be cloned to a new time, sorted by time, and
 * saved to or loaded from XML. When a frame is loaded, each snapshot is linked back to its limb by
 * name through the owner.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using System.Xml;

namespace Rennovia
{
    public class TweenLimbInfo
    {
        /// <summary>
        /// Import leaves this unset; TweenFrame.Import fills it in by looking up the stored name on
        /// the owner.
        /// </summary>
        public Limb SourceLimb;
        public Vector2 Pos;
        public Vector3 Rot;
        public Vector2 Scale;
        public int AnimIndex;
        public string Name;
       
        public TweenLimbInfo(string name, Limb sourceLimb, Vector2 pos, Vector3 rot, Vector2 scale, int animIndex)
        {
            Name = name;
            Pos = pos;
            Rot = rot;
            Scale = scale;
            SourceLimb = sourceLimb;
            AnimIndex = animIndex;
        }

        public TweenLimbInfo()
        {}

        /// <summary>
        /// The value-type fields are copied, but the new snapshot points at the same SourceLimb
        /// object.
        /// </summary>
        public TweenLimbInfo Clone() //DEEP COPY
        {
            return new TweenLimbInfo(Name, SourceLimb, Pos, Rot, Scale, AnimIndex);
        }

        /// <summary>
        /// SourceLimb must be set, because each field is read straight from it.
        /// </summary>
        public void SetValuesFromLimb()
        {
            Name = SourceLimb.Name;
            Pos = SourceLimb.Pos;
            Rot = SourceLimb.Rotation3D;
            Scale = SourceLimb.Scale;
            AnimIndex = SourceLimb.CurAnim;
        }

          /// <summary>
          /// Orders snapshots by limb depth, ascending; equal depths fall back to a string
          /// comparison of limb names. For example, depth 2 sorts before depth 5.
          /// </summary>
          public static int TweenTileInfoSort(TweenLimbInfo x, TweenLimbInfo y)
        {
            if (x.SourceLimb.Depth == y.SourceLimb.Depth)
            {
                return x.SourceLimb.Name.CompareTo(y.SourceLimb.Name); //fallback sort
            }
            return x.SourceLimb.Depth.CompareTo(y.SourceLimb.Depth);
        }

        /// <summary>
        /// A limb without a parent sorts before one with a parent, because false.CompareTo(true) is
        /// -1. When both limbs have parents, their parents are compared instead, and two parentless
        /// limbs compare equal.
        /// </summary>
        public static int TweenTileInfoUpdateSort(TweenLimbInfo x, TweenLimbInfo y)
        {
            bool xHasParent = x.SourceLimb.ParentLimb != null;
            bool yHasParent = y.SourceLimb.ParentLimb != null;
            if (xHasParent && yHasParent) //both have a parent
                return Limb.UpdateLimbSort(x.SourceLimb.ParentLimb, y.SourceLimb.ParentLimb);

            return xHasParent.CompareTo(yHasParent);
        }

        /// <summary>
        /// Each tag is optional, and a missing tag leaves its field unchanged. A non-numeric
        /// TileAnim value makes Convert.ToInt32 throw.
        /// </summary>
        public void Import(XElement node)
        {
            XElement sceneObjectNode = node;
            // Descendants searches the whole subtree, so only the first matching element at any
            // depth is used.
            XElement subNode = RennoviaGlobal.FirstElement(sceneObjectNode.Descendants("Name"));
            if (subNode != null)
            {
                Name = subNode.Value;
            }
            subNode = RennoviaGlobal.FirstElement(sceneObjectNode.Descendants("Pos"));
            if (subNode != null)
            {
                Pos = MathFunctions.Vector2FromString(subNode.Value);
            }
            subNode = RennoviaGlobal.FirstElement(sceneObjectNode.Descendants("Rot"));
            if (subNode != null)
            {
                Rot = MathFunctions.Vector3FromString(subNode.Value);
            }

            subNode = RennoviaGlobal.FirstElement(sceneObjectNode.Descendants("Scale"));
            if (subNode != null)
            {
                Scale = MathFunctions.Vector2FromString(subNode.Value);
            }

            subNode = RennoviaGlobal.FirstElement(sceneObjectNode.Descendants("TileAnim"));
            if (subNode != null)
            {
                AnimIndex = Convert.ToInt32(subNode.Value);
            }

        }

        /// <summary>
        /// The name is written from SourceLimb rather than from Name, so SourceLimb must be set.
        /// The vector strings are read back by the MathFunctions parsers in Import.
        /// </summary>
        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("TweenLimbInfo");
            writer.WriteElementString("Name", SourceLimb.Name);
            writer.WriteElementString("Pos", Pos.ToString());
            writer.WriteElementString("Rot", Rot.ToString());
            writer.WriteElementString("Scale", Scale.ToString());
            writer.WriteElementString("TileAnim", AnimIndex.ToString());
            writer.WriteEndElement();
        }

  
    }

    public class TweenFrame
    {
        /// <summary>
        /// Holds one snapshot per limb of the owner.
        /// </summary>
        private List<TweenLimbInfo> tweenTiles;
        private int frameTime;
        public int FrameTime { get { return frameTime; } }
        public List<TweenLimbInfo> TweenTiles { get { return tweenTiles; } }

        TweenActor owner;

        /// <summary>
        /// The frame captures the owner's current limb poses as soon as it is built.
        /// </summary>
        public TweenFrame(TweenActor ownerActor, int frameTime)
        {
            this.owner = ownerActor;
            this.frameTime = frameTime;
            CreateTweenTiles();
        }

        /// <summary>
        /// Any earlier snapshots are discarded; the new list follows the order of owner.Limbs.
        /// </summary>
        public void CreateTweenTiles()
        {
            if (tweenTiles == null){
                tweenTiles = new List<TweenLimbInfo>();
            }

            tweenTiles.Clear();
            for (int i = 0; i < owner.Limbs.Count; i++)
            {
                TweenLimbInfo lti = new TweenLimbInfo(owner.Limbs[i].Name, owner.Limbs[i], owner.Limbs[i].Pos, owner.Limbs[i].Rotation, owner.Limbs[i].Scale, owner.Limbs[i].CurAnim);
                tweenTiles.Add(lti);
            }

        }

        /// <summary>
        /// Orders frames by ascending frame time.
        /// </summary>
        public static int TweenFrameSort(TweenFrame x, TweenFrame y)
        {
            return x.frameTime.CompareTo(y.frameTime);
        }

        /// <summary>
        /// Matches on the limb reference rather than the name, and returns null if no snapshot has
        /// that limb.
        /// </summary>
        public TweenLimbInfo InfoForLimb(Limb limb)
        {
            
            foreach(TweenLimbInfo tli in tweenTiles){
                if (tli.SourceLimb == limb)
                    return tli;
            }
            return null;
        }


        /// <summary>
        /// The constructor first snapshots the owner's live limbs; those entries are cleared and
        /// replaced with copies of this frame's snapshots, so the new frame repeats this pose at
        /// the given time.
        /// </summary>
        public TweenFrame Clone(int time)
        {//DEEP COPY
            TweenFrame newFrame = new TweenFrame(owner, time);
            newFrame.tweenTiles.Clear();
            for (int i = 0; i < tweenTiles.Count; i++)
            {
                 newFrame.tweenTiles.Add(   tweenTiles[i].Clone());
            }
    

            return newFrame;
        }

        public void Import(XElement node)
        {
            XElement sceneObjectNode = node;
            // If Frametime is missing, the frame keeps the time it was constructed with.
            XElement subNode = RennoviaGlobal.FirstElement(sceneObjectNode.Descendants("Frametime"));
            if (subNode != null)
            {
                frameTime = Convert.ToInt32(subNode.Value);
            }


            IEnumerable<XElement> tileNodeList = sceneObjectNode.Descendants("TweenLimbInfo");
            // Loaded snapshots replace the whole list rather than merging with it.
            tweenTiles.Clear();
            foreach (var tileNode in tileNodeList)
            {
                TweenLimbInfo lti = new TweenLimbInfo();
                lti.Import(tileNode);
                // Each snapshot is relinked to a limb by its stored name.
                lti.SourceLimb = owner.FindLimb(lti.Name);
                tweenTiles.Add(lti);
            }
            // Loaded frames end up in depth-then-name order, which can differ from the limb order
            // CreateTweenTiles uses.
            tweenTiles.Sort(TweenLimbInfo.TweenTileInfoSort);
        }

        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("TweenFrame");
            
            
            // Frametime and the snapshots go inside a TweenTiles element; Import still finds them
            // because it searches all descendants.
            writer.WriteStartElement("TweenTiles");
            //time
            writer.WriteElementString("Frametime", frameTime.ToString());
      


                foreach (TweenLimbInfo tti in tweenTiles)
                {
                    tti.Export(writer); 
                }
            // The first call closes TweenTiles and the second closes TweenFrame.
            writer.WriteEndElement();
            writer.WriteEndElement();



        }

    }
}
