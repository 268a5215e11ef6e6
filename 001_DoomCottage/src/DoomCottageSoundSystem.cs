/*
 * Plays the game's sounds on numbered channels inherited from SoundSystem, using that base class's
 * channel array, sound table and PlaySound helper. Music, menu, player and cut-scene sounds each
 * keep a fixed channel. Zombie, splatter and wood sounds are positional: each call first gets a
 * volume and left/right levels from GetVolumeAndPan, measured against DoomCottageGame.Player's
 * current position. It then advances a cursor through that sound's own block of channels, so many
 * sounds can overlap without cutting each other off. The construction loop is kept paused or
 * resumed on its channel rather than restarted.
 */
using System;
using SdlDotNet.Audio;
using SdlDotNet.Core;
using Jalromex;

namespace DoomCottage
{
    public class DoomCottageSoundSystem : SoundSystem
    {
        /// <summary>
        /// This field is never assigned, so it stays 0 and player pain and death cries play on
        /// channel 0. mPlayerChannel2 carries the thud that sounds alongside the pain cry.
        /// </summary>
        private int mPlayerChannel;
        private int mPlayerChannel2 = 3;
        /// <summary>
        /// Channel 1 is also used by mCutSceneChannel and by TitleBoom, so the gunshot, cut-scene
        /// voice and title boom all share one channel.
        /// </summary>
        private int mGunChannel = 1;
        private int mMenuChannel = 2;
        private int mCutSceneChannel = 1;
        private int mAlarmChannel = 4;
        private int mConstructionChannel = 5;
        private int mPlayerFSL = 6;
        private int mPlayerFSR = 7;
        private int mTitleMusicChannel = 8;
        private int mCutSceneMusicChannel = 9;
        private int mHighScoresMusicChannel = 10;

        /// <summary>
        /// Cursor for the zombie pool. Each call increments it before use and wraps it to the
        /// minimum once it reaches the maximum, so the maximum is exclusive and only channels 20 to
        /// 319 are used. For example, 319 becomes 320, which is reset to 20.
        /// </summary>
        private int mZombieChannel = 20;
        private int mMinZombieChannel = 20;
        private int mMaxZombieChannel = 320;

        /// <summary>
        /// The splatter pool starts at 320, the zombie pool's exclusive end, so the two pools never
        /// overlap. Its channels run from 320 to 349.
        /// </summary>
        private int mSplatterChannel = 320;
        private int mMinSplatterChannel = 320;
        private int mMaxSplatterChannel = 350;

        /// <summary>
        /// The wood pool covers channels 350 to 369 and is shared by knock, crack, smash and all
        /// three door sounds.
        /// </summary>
        private int mWoodChannel = 350;
        private int mMinWoodChannel = 350;
        private int mMaxWoodChannel = 370;


        public void StartTitleMusic()
        {
            mChannels[mTitleMusicChannel].FadeIn(mSounds["38964__SoundAuthorA__archi_soundscape_horror1"], 1000, 1000);
        }

        public void TitleBoom()
        {
            PlaySound("35648__SoundAuthorB__TOMS_EFFECT_01", 1);
        }

        public void StopTitleMusic()
        {
            mChannels[mTitleMusicChannel].Fadeout(2000);
        }

        public void StartCutSceneMusic()
        {
            mChannels[mCutSceneMusicChannel].FadeIn((Sound)mSounds["32805__SoundAuthorC__spooky_dark_pad"], 2000, 1000);
        }

        public void StopCutSceneMusic()
        {
            mChannels[mCutSceneMusicChannel].Fadeout(mNumChannels);
            // Just in case any CS voice still playing
            mChannels[mCutSceneChannel].Fadeout(mNumChannels);
        }

        /// <summary>
        /// The sound name is built from the stage and side, so stage 2, side 1 looks up "CS2_1".
        /// </summary>
        public void PlayCutSceneVO(int stage, int side)
        {
            string SoundName;
            SoundName = "CS" + stage + "_" + side;

            // A name missing from the table plays nothing and raises no error.
            if (mSounds.ContainsKey(SoundName))
            {
                PlaySound(SoundName, mCutSceneChannel);

            }
        }

        public void PlayHighScoreMusic()
        {
            PlaySound("King Oliver - Dead Man Blues", mHighScoresMusicChannel);
        }

        public void StopHighScoreMusic()
        {
            mChannels[mHighScoresMusicChannel].Fadeout(8000);
        }

        public void PlayGuyHurt()
        {
            // Random.Next() is never negative, so % 4 + 1 picks pain1 to pain4.
            PlaySound("pain" + (Program.Rand.Next() % 4 + 1), mPlayerChannel);
            PlaySound("thud", mPlayerChannel2);
        }

        public void PlayGuyDies()
        {
            PlaySound("guydie", mPlayerChannel);
        }

        public void PlayGuyAlarm()
        {
            PlaySound("35648__SoundAuthorB__TOMS_EFFECT_01", mAlarmChannel, 170);
        }


        public void PlayGuyLeftShoe()
        {
            PlaySound("fsleft", mPlayerFSL, 120);
        }

        public void PlayGuyRightShoe()
        {
            PlaySound("fsright", mPlayerFSR, 120);
        }

        public void PlayShotGunSound()
        {
            PlaySound("shotgun", mGunChannel);
        }

        public void PlayMenuMoveSound()
        {
            PlaySound("zombiegroan1", mMenuChannel);
        }

        public void PlayMenuSelectSound()
        {
            PlaySound("splat", mMenuChannel);
        }
        

        public void StartConstruction()
        {
            // The loop starts from the beginning only when the channel is free; otherwise the
            // paused loop picks up where it stopped.
            if (ChannelFree(mConstructionChannel))
                mChannels[mConstructionChannel].Play((Sound)mSounds["construction"], true);
            else
                mChannels[mConstructionChannel].Resume();
        }
        public void StopConstruction()
        {
            // A free channel is first loaded with the loop and then paused at once. Either way the
            // channel ends up holding the paused loop, ready for StartConstruction to resume.
            if (ChannelFree(mConstructionChannel))
                mChannels[mConstructionChannel].Play((Sound)mSounds["construction"], true);

            mChannels[mConstructionChannel].Pause();
        }
        public void PlayBulletHitZombieSound(Int32 worldX, Int32 worldY)
        {
            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            // The cursor moves before playing, so a new splat takes the next channel in the pool
            // instead of replacing the previous one.
            mSplatterChannel++;
            if (mSplatterChannel >= mMaxSplatterChannel)
                mSplatterChannel = mMinSplatterChannel;
            PlaySound("splat", mSplatterChannel, (Int32)volume, (Int32)leftPan, (Int32)rightPan);
        }

     

        public void PlayZombieDieSound(Int32 worldX, Int32 worldY)
        {
            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);

            mSplatterChannel++;
            if (mSplatterChannel >= mMaxSplatterChannel)
                mSplatterChannel = mMinSplatterChannel;
            PlaySound("zombiedie", mSplatterChannel, (Int32)volume, (Int32)leftPan, (Int32)rightPan);

            // The cursor is advanced a second time so the groan gets its own channel and does not
            // replace the death sound just started.
            mSplatterChannel++;
            if (mSplatterChannel >= mMaxSplatterChannel)
                mSplatterChannel = mMinSplatterChannel;

            // NextDouble returns a value in [0, 1), so each groan is picked about half the time.
            if (Program.Rand.NextDouble() > 0.5)
                PlaySound("zombiegroan1", mSplatterChannel, (Int32)volume, (Int32)leftPan, (Int32)rightPan);
            else
                PlaySound("zombiegroan2", mSplatterChannel, (Int32)volume, (Int32)leftPan, (Int32)rightPan);
        }

        private static void GetVolumeAndPan(Int32 worldX, Int32 worldY,
        out float volume, out float leftPan, out float rightPan)
        {
            // Offsets are measured from the player, so the listener is always the player's current
            // position.
            Int64 diffx = worldX - DoomCottageGame.Player.X;
            Int64 diffy = worldY - DoomCottageGame.Player.Y;
            // The squared distance is kept in Int64 so large offsets do not overflow before the
            // square root.
            Int64 distsq = (diffx * diffx) + (diffy * diffy);

            volume = 3000.0f;
            // A zero distance skips this block and keeps the loudest volume, as for any sound
            // nearer than 3.25 units.
            if (distsq > 0)
            {
                // Distance is scaled by 3.25 and clamped to at least 1, then used to divide 3000.
                // At distance 65 this gives 20, so the volume is 150. At distance 2 the ratio is
                // about 0.62, which clamps to 1, so the volume stays 3000.
                float dist = (float)Math.Sqrt(distsq);
                dist /= 3.25f;
                if (dist < 1f)
                    dist = 1f;
                volume = 3000.0f * (1.0f / dist);
            }
            // Only the horizontal offset affects panning. A source 200 units to the right gives
            // pan 0.5, and anything 400 or more units away clamps to ±1.
            float pan = diffx / 400.0f;
            if (pan > 1)
                pan = 1.0f;
            if (pan < -1)
                pan = -1.0f;
            // Both sides start at full level, so a source with no horizontal offset, such as one
            // straight above or below, plays equally in both.
            leftPan = 255;
            rightPan = 255;
            // For a source to the right, the left side drops to 64 and scales by (1 - pan). At
            // pan 0.5 that gives left 32 while the near right side stays at 255.
            if (pan > 0)
            {
                leftPan = 64;
                leftPan *= (1.0f - pan);

            }
            // This mirrors the right-hand case: at pan -0.5 the right side is 32 and the left is
            // 255.
            if (pan < 0)
            {
                rightPan = 64;
                rightPan *= (1.0f + pan);
            }
        }

        public void PlayZombieSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            mZombieChannel++;
            if (mZombieChannel >= mMaxZombieChannel)
                mZombieChannel = mMinZombieChannel;

            // This picks one of zombie1 to zombie25.
            String sound = "zombie" + (Program.Rand.Next() % 25 + 1);
            PlaySound(sound, mZombieChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }

        public void PlayZombieTalkSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            mZombieChannel++;
            if (mZombieChannel >= mMaxZombieChannel)
                mZombieChannel = mMinZombieChannel;

            // This picks zombietalk1 or zombietalk2.
            String sound = "zombietalk" + (Program.Rand.Next() % 2 + 1);
            PlaySound(sound, mZombieChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }

        public void PlayWoodKnockSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            mWoodChannel++;
            if (mWoodChannel >= mMaxWoodChannel)
                mWoodChannel = mMinWoodChannel;

            // This picks one of woodknock1 to woodknock6.
            String sound = "woodknock" + (Program.Rand.Next() % 6 + 1);
            PlaySound(sound, mWoodChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }

        public void PlayWoodCrackSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            mWoodChannel++;
            if (mWoodChannel >= mMaxWoodChannel)
                mWoodChannel = mMinWoodChannel;

            // This picks one of woodcrack1 to woodcrack4.
            String sound = "woodcrack" + (Program.Rand.Next() % 4 + 1);
            PlaySound(sound, mWoodChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }

        public void PlayWoodSmashSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            mWoodChannel++;
            if (mWoodChannel >= mMaxWoodChannel)
                mWoodChannel = mMinWoodChannel;

            // This picks one of woodsmash1 to woodsmash3.
            String sound = "woodsmash" + (Program.Rand.Next() % 3 + 1);
            PlaySound(sound, mWoodChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }

        public void PlayDoorHandleSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            // Door sounds use the wood pool's cursor, so they take turns on channels with knocks,
            // cracks and smashes.
            mWoodChannel++;
            if (mWoodChannel >= mMaxWoodChannel)
                mWoodChannel = mMinWoodChannel;

            String sound = "doorhandle";
            PlaySound(sound, mWoodChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }

        public void PlayDoorCloseSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            mWoodChannel++;
            if (mWoodChannel >= mMaxWoodChannel)
                mWoodChannel = mMinWoodChannel;

            String sound = "doorshut";
            PlaySound(sound, mWoodChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }

        public void PlayDoorOpenSound(Int32 worldX, Int32 worldY)
        {

            float volume;
            float leftPan;
            float rightPan;
            GetVolumeAndPan(worldX, worldY, out volume, out leftPan, out rightPan);
            mWoodChannel++;
            if (mWoodChannel >= mMaxWoodChannel)
                mWoodChannel = mMinWoodChannel;

            String sound = "creakopen";
            PlaySound(sound, mWoodChannel, (Int32)volume, (Int32)leftPan,
             (Int32)rightPan);
        }
    }
}
