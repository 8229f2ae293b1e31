/*
 * Sets up the shared static configuration of PosterController once, before the class is first
 * used. It fixes the poster and fanart pixel sizes and the two player folders beside the running
 * assembly, and creates the shared logger from the saved application settings. It then builds two
 * jagged tables of transition effects that hold the same 55 effects. The first table has 15 named
 * groups, mostly one per effect family. The second has 26 unnamed groups, in which most effects
 * stand alone and only related variants are bundled.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Log;
using TransitionEffects;

namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// The CLR runs this static constructor once, before any static member is read or any
        /// instance is made, so every field below is ready by then. If any line throws, such as
        /// reading settings or building the logger, later uses of PosterController raise
        /// TypeInitializationException instead of running.
        /// </summary>
        static PosterController()
        {
            versionsuffix = "Dev";

            // Only the number 30000 is set here; its unit depends on the code that reads the
            // timeout.
            mplayertimeout = 30000;

            // Posters are 1000 by 1500, a height-to-width ratio of 1.5 (3:2), while fanart below
            // is 1920 by 1080, which is 16:9.
            posterHeight = 1500;
            posterWidth = 1000;
            fanartHeight = 1080;
            fanartWidth = 1920;
            // GetDirectoryName drops the assembly file name and leaves no trailing separator, so
            // "\\mplayer\\" adds the separator back and ends with one. A file name can then be
            // appended directly, giving something like "<exe folder>\mplayer\name". The
            // backslashes tie this path to Windows separators.
            mPlayerLocation = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\mplayer\\";
            // Built the same way as the path above, but pointing at the sibling "mplayer2" folder.
            mPlayer2Location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\mplayer2\\";

            // Both logging flags come from the user/application settings and must be assigned
            // before the LogWriter below, because it receives them as arguments.
            logtofile = MoviePoster.Properties.Settings.Default.enableLog;
            logtoconsole = MoviePoster.Properties.Settings.Default.logToConsole;
            // LogWriter takes the console flag first and the file flag second, the reverse of the
            // order the flags are assigned above. Swapping the arguments would swap the two
            // outputs.
            LogWriter = new Log.LogWriter(logtoconsole, logtofile);

            // Starts at zero, so no minimum movie count is imposed unless other code raises it.
            minMovieCount = 0;
            // A jagged array: each inner array is a group of related effects, and every effect
            // carries a display Name. There are 15 groups holding 55 effects; the group sizes in
            // order are 5, 2, 2, 2, 3, 2, 3, 6, 3, 3, 3, 8, 5, 4 and 4. The instances are static,
            // so the same effect objects are reused by every PosterController. In the Swirl Grid
            // group, the first argument is a multiple of 2π: 2.0 * 2π = 4π is two full turns, 8.0
            // * 2π is eight, and a negative factor such as -4.0 * 2π turns the other way. Banded
            // Swirl 1 uses 0.1 * 2π ≈ 0.63 radians. In the Line Reveal group, each origin sits 0.2
            // outside the unit square, and adding the offset moves it to the opposite margin, for
            // example -0.2 + 1.4 = 1.2. The normal always points the same way as the offset. The
            // Ripple entries are five default instances that differ only by Name. Swirl 1 and 3
            // share the angle 4π, and Swirl 2 and 4 share -4π. Slide In uses four axis directions
            // of length 1.
            transitionEffects = new TransitionEffect[][]
            {
                new TransitionEffect[]
                {
                    new ShrinkTransitionEffect { Name = "Shrink" },
                    new BlindsTransitionEffect { Name = "Blinds" },
                    new CloudRevealTransitionEffect { Name = "Cloud" },
                    new RandomCircleRevealTransitionEffect { Name = "Random Circle" },
                    new FadeTransitionEffect { Name = "Fade" },
                },
                new TransitionEffect[]
                {
                    new WaveTransitionEffect { Name = "Wave" },
                    new RadialWiggleTransitionEffect { Name = "Radial Wiggle" },
                },
                new TransitionEffect[]
                {
                    new BloodTransitionEffect { Name = "Blood" },
                    new CircleStretchTransitionEffect { Name = "Circle Stretch" },
                },
                new TransitionEffect[]
                {
                    new DisolveTransitionEffect { Name = "Disolve" },
                    new DropFadeTransitionEffect { Name = "Drop Fade" },
                },
                new TransitionEffect[]
                {
                    new RotateCrumbleTransitionEffect { Name = "Rotate Crumble" },
                    new WaterTransitionEffect { Name = "Water" },
                    new CrumbleTransitionEffect { Name = "Crumble" },
                },
                new TransitionEffect[]
                {
                    new RadialBlurTransitionEffect { Name = "Radial Blur" },
                    new CircularBlurTransitionEffect { Name = "Circular Blur" },
                },
                new TransitionEffect[]
                {
                    new PixelateTransitionEffect { Name = "Pixelate" },
                    new PixelateInTransitionEffect { Name = "Pixelate In" },
                    new PixelateOutTransitionEffect { Name = "Pixelate Out" },
                },
                new TransitionEffect[]
                {
                    new SwirlGridTransitionEffect(2.0 * 2*Math.PI) { Name = "Swirl Grid 1" },
                    new SwirlGridTransitionEffect(8.0 * 2*Math.PI) { Name = "Swirl Grid 2" },
                    new SmoothSwirlGridTransitionEffect(2.0 * 2*Math.PI) { Name = "Swirl Grid 3" },
                    new SmoothSwirlGridTransitionEffect(8.0 * 2*Math.PI) { Name = "Swirl Grid 4" },
                    new SmoothSwirlGridTransitionEffect(-4.0 * 2*Math.PI) { Name = "Swirl Grid 5" },
                    new SmoothSwirlGridTransitionEffect(-3.0 * 2*Math.PI) { Name = "Swirl Grid 6" },
                },
                new TransitionEffect[]
                {
                    new MostBrightTransitionEffect { Name = "Most Bright" },
                    new LeastBrightTransitionEffect { Name = "Least Bright" },
                    new SaturateTransitionEffect { Name = "Saturate" },
                },
                new TransitionEffect[]
                {
                    new BandedSwirlTransitionEffect(0.1 * 2*Math.PI, 50) { Name = "Banded Swirl 1" },
                    new BandedSwirlTransitionEffect(0.5 * 2*Math.PI, 10) { Name = "Banded Swirl 2" },
                    new BandedSwirlTransitionEffect(-0.5 * 2*Math.PI, 10) { Name = "Banded Swirl 3" },
                },
                new TransitionEffect[]
                {
                    new CircleRevealTransitionEffect { Name = "Circle Reveal 1", FuzzyAmount = 0.0 },
                    new CircleRevealTransitionEffect { Name = "Circle Reveal 2", FuzzyAmount = 0.1 },
                    new CircleRevealTransitionEffect { Name = "Circle Reveal 3", FuzzyAmount = 0.5 },
                },
                new TransitionEffect[]
                {
                    new LineRevealTransitionEffect { Name = "Line Reveal 1", LineOrigin = new Point(-0.2, -0.2), LineNormal = new Point(+1, 0), LineOffset = new Point(+1.4, 0), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { Name = "Line Reveal 2", LineOrigin = new Point(+1.2, -0.2), LineNormal = new Point(-1, 0), LineOffset = new Point(-1.4, 0), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { Name = "Line Reveal 3", LineOrigin = new Point(-0.2, -0.2), LineNormal = new Point(0, +1), LineOffset = new Point(0, +1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { Name = "Line Reveal 4", LineOrigin = new Point(-0.2, +1.2), LineNormal = new Point(0, -1), LineOffset = new Point(0, -1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { Name = "Line Reveal 5", LineOrigin = new Point(-0.2, -0.2), LineNormal = new Point(+1, +1), LineOffset = new Point(+1.4, +1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { Name = "Line Reveal 6", LineOrigin = new Point(+1.2, 1.2), LineNormal = new Point(-1, -1), LineOffset = new Point(-1.4, -1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { Name = "Line Reveal 7", LineOrigin = new Point(+1.2, -0.2), LineNormal = new Point(-1, +1), LineOffset = new Point(-1.4, +1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { Name = "Line Reveal 8", LineOrigin = new Point(-0.2, +1.2), LineNormal = new Point(+1, -1), LineOffset = new Point(+1.4, -1.4), FuzzyAmount = 0.2 },
                },
                new TransitionEffect[]
                {
                    new RippleTransitionEffect { Name = "Ripple 1" },
                    new RippleTransitionEffect { Name = "Ripple 2" },
                    new RippleTransitionEffect { Name = "Ripple 3" },
                    new RippleTransitionEffect { Name = "Ripple 4" },
                    new RippleTransitionEffect { Name = "Ripple 5" },
                },
                new TransitionEffect[]
                {
                    new SlideInTransitionEffect { Name = "Slide In 1", SlideAmount = new Point(+1, 0) },
                    new SlideInTransitionEffect { Name = "Slide In 2", SlideAmount = new Point(0, +1) },
                    new SlideInTransitionEffect { Name = "Slide In 3", SlideAmount = new Point(-1, 0) },
                    new SlideInTransitionEffect { Name = "Slide In 4", SlideAmount = new Point(0, -1) },
                },
                new TransitionEffect[]
                {
                    new SwirlTransitionEffect(4 * Math.PI) { Name = "Swirl 1" },
                    new SwirlTransitionEffect(-4 * Math.PI) { Name = "Swirl 2" },
                    new SwirlTransitionEffect(4 * Math.PI) { Name = "Swirl 3" },
                    new SwirlTransitionEffect(-4 * Math.PI) { Name = "Swirl 4" },
                }
            };
            // Holds the same 55 effects with the same constructor arguments and property values as
            // transitionEffects, but unnamed and regrouped into 26 groups. The first 16 groups
            // each hold one effect, from Shrink through Circular Blur. Pixelate, Swirl Grid,
            // Banded Swirl, Circle Reveal, Line Reveal, Ripple, Slide In and Swirl keep their
            // variants together. Most Bright and Least Bright form one group, with Saturate split
            // off into its own. These are separate instances from those in transitionEffects, so
            // setting a property on one table's effect leaves the other table unchanged. A change
            // to an effect's parameters has to be made in both tables to keep them matching.
            transitionEffectsSingle = new TransitionEffect[][]
            {
                new TransitionEffect[]
                {
                    new ShrinkTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new BlindsTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new CloudRevealTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new RandomCircleRevealTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new FadeTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new WaveTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new RadialWiggleTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new BloodTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new CircleStretchTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new DisolveTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new DropFadeTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new RotateCrumbleTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new WaterTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new CrumbleTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new RadialBlurTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new CircularBlurTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new PixelateTransitionEffect(),
                    new PixelateInTransitionEffect(),
                    new PixelateOutTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new SwirlGridTransitionEffect(2.0 * 2*Math.PI),
                    new SwirlGridTransitionEffect(8.0 * 2*Math.PI),
                    new SmoothSwirlGridTransitionEffect(2.0 * 2*Math.PI),
                    new SmoothSwirlGridTransitionEffect(8.0 * 2*Math.PI),
                    new SmoothSwirlGridTransitionEffect(-4.0 * 2*Math.PI),
                    new SmoothSwirlGridTransitionEffect(-3.0 * 2*Math.PI),
                },
                new TransitionEffect[]
                {
                    new MostBrightTransitionEffect(),
                    new LeastBrightTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new SaturateTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new BandedSwirlTransitionEffect(0.1 * 2*Math.PI, 50),
                    new BandedSwirlTransitionEffect(0.5 * 2*Math.PI, 10),
                    new BandedSwirlTransitionEffect(-0.5 * 2*Math.PI, 10),
                },
                new TransitionEffect[]
                {
                    new CircleRevealTransitionEffect { FuzzyAmount = 0.0 },
                    new CircleRevealTransitionEffect { FuzzyAmount = 0.1 },
                    new CircleRevealTransitionEffect { FuzzyAmount = 0.5 },
                },
                new TransitionEffect[]
                {
                    new LineRevealTransitionEffect { LineOrigin = new Point(-0.2, -0.2), LineNormal = new Point(+1, 0), LineOffset = new Point(+1.4, 0), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { LineOrigin = new Point(+1.2, -0.2), LineNormal = new Point(-1, 0), LineOffset = new Point(-1.4, 0), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { LineOrigin = new Point(-0.2, -0.2), LineNormal = new Point(0, +1), LineOffset = new Point(0, +1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { LineOrigin = new Point(-0.2, +1.2), LineNormal = new Point(0, -1), LineOffset = new Point(0, -1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { LineOrigin = new Point(-0.2, -0.2), LineNormal = new Point(+1, +1), LineOffset = new Point(+1.4, +1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { LineOrigin = new Point(+1.2, 1.2), LineNormal = new Point(-1, -1), LineOffset = new Point(-1.4, -1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { LineOrigin = new Point(+1.2, -0.2), LineNormal = new Point(-1, +1), LineOffset = new Point(-1.4, +1.4), FuzzyAmount = 0.2 },
                    new LineRevealTransitionEffect { LineOrigin = new Point(-0.2, +1.2), LineNormal = new Point(+1, -1), LineOffset = new Point(+1.4, -1.4), FuzzyAmount = 0.2 },
                },
                new TransitionEffect[]
                {
                    new RippleTransitionEffect(),
                    new RippleTransitionEffect(),
                    new RippleTransitionEffect(),
                    new RippleTransitionEffect(),
                    new RippleTransitionEffect(),
                },
                new TransitionEffect[]
                {
                    new SlideInTransitionEffect { SlideAmount = new Point(+1, 0) },
                    new SlideInTransitionEffect { SlideAmount = new Point(0, +1) },
                    new SlideInTransitionEffect { SlideAmount = new Point(-1, 0) },
                    new SlideInTransitionEffect { SlideAmount = new Point(0, -1) },
                },
                new TransitionEffect[]
                {
                    new SwirlTransitionEffect(4 * Math.PI),
                    new SwirlTransitionEffect(-4 * Math.PI),
                    new SwirlTransitionEffect(4 * Math.PI),
                    new SwirlTransitionEffect(-4 * Math.PI),
                }
            };
        }
    }
}
