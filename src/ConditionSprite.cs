/*
 * Status-effect overlay sprite whose flags record which ending conditions take it down.
 * AnimationTeleport.start, for one, removes through the monster every such sprite whose EndAct is
 * set. It is placed at 0, 0 with draw depth .5f, not persistent and not reversed. Only its
 * flipping, end-destruction, looping and default depth come from the caller.
 */
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class ConditionSprite : Sprite
    {
        //what status conditions hold this sprite up
        public bool EndSlow { get; set; }
        public bool EndBolster { get; set; }
        public bool EndBreach { get; set; }
        public bool EndShield { get; set; }
        public bool EndAct { get; set; }

        public bool JustSlow { get; set; }
        public bool JustShield { get; set; }

        //for breach, which player it came from
        public Player BreachSource { get; set; }

        //so we can reverse in just one state
        public bool ReverseOut { get; set; }

        public ConditionSprite(SpriteData animation = null, bool draw_flip = false,
                                        bool destroy_at_end = false,
                                        float default_draw_depth = .5f, bool loop = true,
                                        bool reverse_out = false,
                                        bool endSlow = false, bool endBolster = false, bool endBreach = false,
                                        bool endShield = false, bool endAct = false)
            : base(animation, 0, 0, draw_flip, .5f, destroy_at_end, false, default_draw_depth, loop, false)
        {
            // All five End flags default to false, so a sprite built without them is tied to no
            // condition.
            EndSlow = endSlow;
            EndBolster = endBolster;
            EndBreach = endBreach;
            EndShield = endShield;
            EndAct = endAct;

            JustSlow = false;
            JustShield = true;

            BreachSource = null;

            // reverse_out is kept here rather than passed to the base, whose Reverse stays false.
            ReverseOut = reverse_out;
        }
    }
}
