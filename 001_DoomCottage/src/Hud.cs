/*
 * Draws the in-game HUD and pays pending score into the game score. Update advances timers for the
 * heartbeat pulse, the alarm blink and the sliding death banner. It then moves part of
 * mExtraCounter and of each queued Counter into the score every frame, paying everything at once
 * after the player dies. NewCounter queues a tally and UpdateCounter rewrites the newest one,
 * which is left unpaid while the game's Zombo count is positive. Draw reads player and game state
 * to print ammo, planks, stamina, score and pending tallies, to tint and size the heart and to
 * show the death banner.
 */
using System.Collections.Generic;
using Jalromex;

namespace DoomCottage
{
    class Hud
    {
        Jalromex.Animationery.Animation mHud1;
        Jalromex.Animationery.Animation mHud2;
        Jalromex.Animationery.Animation mHud3;
        Jalromex.Animationery.Animation mHudPlayer;
        Jalromex.Animationery.Animation mHudHeart;
        Jalromex.Animationery.Animation mHudAlarm;
        Jalromex.Animationery.Animation mHudDoom;
        float mHeartBeatTimer;
        int mBeat;
        /// <summary>
        /// Resting heart scale; each beat raises it, and Update eases it back toward 0.5.
        /// </summary>
        float mHeartScale = 0.5f;
        /// <summary>
        /// Seconds the instructions hint stays visible after a reset.
        /// </summary>
        float mInstructionsTimer = 10;
        /// <summary>
        /// Start position of the death banner; after death Update slides it left to x 230 and up to
        /// y 280.
        /// </summary>
        float mT2X = 800;
        float mT2Y = 400;
        float mTimer;

        public long mExtraCounter;

        /// <summary>
        /// Queued score tallies, oldest first; only the last one is changed by UpdateCounter.
        /// </summary>
        List<Counter> mCounters = new List<Counter>();
        /// <summary>
        /// Scratch list, so counters that empty during the loop are removed after it rather than
        /// while indexing.
        /// </summary>
        List<Counter> mCounterRemovals = new List<Counter>();

        public Hud()
        {
            mHud1 = AnimationResourceHandler.GetAnimation("resources/animations/hud1");
            mHud2 = AnimationResourceHandler.GetAnimation("resources/animations/hud2");
            mHud3 = AnimationResourceHandler.GetAnimation("resources/animations/hud3");
            mHudPlayer = AnimationResourceHandler.GetAnimation("resources/animations/hudplayer");
            mHudHeart = AnimationResourceHandler.GetAnimation("resources/animations/heart");
            mHudAlarm = AnimationResourceHandler.GetAnimation("resources/animations/hudalarm");
            mHudDoom = AnimationResourceHandler.GetAnimation("resources/animations/huddoom");
        }

        public void Reset()
        {
            mHeartBeatTimer = 0;
            mBeat = 0;
            mHeartScale = 0.5f;
            mInstructionsTimer = 10;
            mT2X = 800;
            mT2Y = 400;
            mTimer = 0;
            mExtraCounter = 0;
            mCounters.Clear();
            mFlashTimer = 0;
            mFlash = false;
        }

        public void NewCounter(long score, long multiplier)
        {
            Counter m = new Counter(score, multiplier);
            mCounters.Add(m);
        }

        /// <summary>
        /// Only the newest counter is overwritten; with no counters the call does nothing.
        /// </summary>
        public void UpdateCounter(long score, long multiplier)
        {
            if (mCounters.Count > 0)
            {
                mCounters[mCounters.Count - 1].multiplier = multiplier;
                mCounters[mCounters.Count - 1].score = score;
            }
        }

        /// <summary>
        /// Flips every 0.1 s to blink the alarm icon.
        /// </summary>
        float mFlashTimer;
        bool mFlash;

        public void Update(float TimeInterval)
        {
            mInstructionsTimer -= TimeInterval;

            // After death the banner steps left 5 pixels every 0.05 s until x 230, and drifts up
            // 25 pixels per second until y 280.
            if (DoomCottageGame.Player.Dead)
            {
                mTimer -= TimeInterval;
                if (mTimer < 0)
                {
                    mTimer += 0.05f;
                    mT2X -= 5;
                }

                if (mT2X < 230)
                    mT2X = 230;

                if (mT2Y > 280)
                    mT2Y -= 25 * TimeInterval;
                
            }


            mFlashTimer += TimeInterval;
            if (mFlashTimer > 0.1f)
            {
                mFlashTimer -= 0.1f;
                mFlash = !mFlash;
            }

            // Phase advances faster with a higher heart rate; each beat cycle spans 0.9 units of
            // phase, and any excess carries into the next cycle.
            mHeartBeatTimer += (TimeInterval * DoomCottageGame.Player.HeartRate);

            if (mHeartBeatTimer > 0.9f)
            {
                mHeartBeatTimer -= 0.9f;
                mBeat = 0;
            }

            // mBeat goes from 0 to 1 at the start of a cycle, setting the scale to 1, then from 1
            // to 2 once the phase passes 0.2, adding another 0.2. This gives two pulses per cycle.
            if (mBeat == 0)
            {
                if (mHeartBeatTimer < 0.2f)
                {
                    this.mHeartScale = 1;
                    mBeat = 1;
                }
            }

            if (mBeat == 1)
            {
                if (mHeartBeatTimer > 0.2f)
                {
                    this.mHeartScale += 0.2f;
                    mBeat = 2;
                }
            }

            // Eases the scale halfway back to 0.5 each frame, e.g. 1.0 becomes 0.75, then 0.625.
            mHeartScale += (0.5f - mHeartScale) * 0.5f;

            int cNum = mCounters.Count;

            // While Zombo is positive the newest counter is left out of the loop, so it is neither
            // paid nor removed.
            if (Program.Instance.Game.Zombo > 0)
                cNum--;

            // Pays 1% of the extra pool per frame, at least 1 and never more than remains. For
            // example, 250 pays 2, 50 pays 1 and 0 pays 0; on death the whole pool is paid at
            // once.
            long BY = mExtraCounter / 100;

            if (BY < 1)
                BY = 1;

            if (BY > mExtraCounter)
                BY = mExtraCounter;

            if (DoomCottageGame.Player.Dead)
                BY = mExtraCounter;

            mExtraCounter -= BY;
            Program.Instance.Game.Score += BY;

            mCounterRemovals.Clear();
            for (int i = 0; i < cNum; i++)
            {
                // The timer is set to 1 and then decremented back to 0 in the same pass, so every
                // counter in range is paid each frame.
                if (mCounters[i].timer == 0)
                {
                    // Takes a tenth of the remaining base score, clamped to 1..100 and to what
                    // remains, then multiplies it. For example, score 500 at x3 pays 50 x 3 = 150
                    // this frame, and score 5 pays 1 x 3.
                    long amount = mCounters[i].score / 10;

                    if (amount < 1)
                        amount = 1;

                    if (amount > 100)
                        amount = 100;

                    if (amount > mCounters[i].score)
                        amount = mCounters[i].score;

                    if (DoomCottageGame.Player.Dead)
                        amount = mCounters[i].score;

                    mCounters[i].score -= amount;

                    amount *= mCounters[i].multiplier;

                    Program.Instance.Game.Score += amount;
                    // Emptied counters are collected here and removed after the loop so the
                    // indices stay valid during it.
                    if (mCounters[i].score == 0)
                        mCounterRemovals.Add(mCounters[i]);


                    mCounters[i].timer = 1;
                }

                mCounters[i].timer--;
            }

            foreach (Counter c in mCounterRemovals)
                mCounters.Remove(c);

            mHudAlarm.Update((int)(TimeInterval * 1000));

        }

        public void Draw()
        {
            Jalromex.Drawing.BitmapFont font = Program.Instance.Game.Font;

            font.PrintString(DoomCottageGame.Player.Ammo.ToString(), 84, -7, System.Drawing.Color.FromArgb(255, 255, 255, 40), true, 3);
            font.PrintString(DoomCottageGame.Player.Planks.ToString(), 84, 50, System.Drawing.Color.FromArgb(255, 11, 255, 234), true, 3);

            mHud1.DrawScaled(4, 4, 2, false, System.Drawing.Color.White);



            int zo = Program.Instance.Game.Zombo;
            int pax = Program.Instance.Game.Pax;

            int posX = 10;
            float scaleZombo = 3;

            if (zo > 0)
            {
                scaleZombo = Program.Instance.Game.ZomboScale;

                string number = zo.ToString();

                // A count of 8 is shown as MAX.
                if (zo == 8)
                    number = "MAX";

                font.PrintString(number, posX, 90, System.Drawing.Color.Blue, true, scaleZombo);
                posX += font.GetStringWidth(number, scaleZombo);

                // The icon is placed right after the number and drawn one scale step smaller than
                // it.
                mHud2.DrawScaled(posX, 90, scaleZombo - 1, false, System.Drawing.Color.White);
            }
            else if(pax > 0)
            {
                font.PrintString(pax.ToString(), posX, 90, System.Drawing.Color.Aquamarine, true, scaleZombo);
                posX += 16;

                mHud3.DrawScaled(posX, 140, 2, false, System.Drawing.Color.White);
            }
            
            

            mHudPlayer.DrawScaled(736, 536, 8, true, System.Drawing.Color.White);

            if (DoomCottageGame.Player.Dead == false)
            {
                // Green and blue follow health, so the heart grows redder as health falls: health
                // 1.0 gives 255 (white), 0.5 gives 127. An active alarm forces pure red.
                int gb = (int)(255.0f * DoomCottageGame.Player.mHealth);

                if (DoomCottageGame.Player.mAlarmTimer > 0)
                    gb = 0;

                mHudHeart.DrawScaled(748, 548, mHeartScale, true, System.Drawing.Color.FromArgb(255, 255, gb, gb));

                if (DoomCottageGame.Player.mAlarmTimer > 0)
                {
                    // With more than 2 s of alarm left the icon shows steadily; after that it
                    // blinks with mFlash.
                    if (DoomCottageGame.Player.mAlarmTimer > 2 || mFlash)
                        mHudAlarm.DrawScaled(748, 548, 2, false, System.Drawing.Color.White);
                }

            }
            else
            {
                mHudHeart.DrawScaled(748, 548, 0.5f, true, System.Drawing.Color.FromArgb(255, 128, 128, 128));
            }

            font.PrintString("{cffaaff}stanima: " + DoomCottageGame.Player.mStamina.ToString("#.##") + "JOULES", 470, -3, System.Drawing.Color.White, true, 2);
            font.PrintString("SCORE: {cff00ff}" + Program.Instance.Game.Score, 20 + 150, 4, System.Drawing.Color.Red, true, 2);

            // Pending amounts are listed under the score, 18 pixels apart, with the extra pool
            // first.
            int b = 22;

            if (mExtraCounter > 0)
            {
                font.PrintString("{cff00ff}" + mExtraCounter, 20 + 150, b, System.Drawing.Color.Red, true, 2);
                b += 18;
            }

            foreach (Counter c in mCounters)
            {
                font.PrintString("{cff00ff}" + c.score + "x" + c.multiplier, 20 + 150, b, System.Drawing.Color.Red, true, 2);
                b += 18;
            }


            if (DoomCottageGame.Player.Dead)
            {
                mHudDoom.DrawScaled((int)(mT2X), (int)(mT2Y - 64), 3, false, System.Drawing.Color.White);

                // The continue prompt appears only once the game's doom timer passes 4.
                if (Program.Instance.Game.mDoomTimer > 4)
                {
                    font.PrintString("PRESS enter OR left click", 500, 350, System.Drawing.Color.Red, true, 2);
                }
            }


            if (mInstructionsTimer > 0)
            {
                string s1 = "press i for instruction";
                int sw = font.GetStringWidth(s1, 2);
                // Centres the hint on x 400 using its measured width.
                font.PrintString(s1, 400 - sw / 2, 560, System.Drawing.Color.Azure, true, 2);
            }
        }

    }
}
