// Plain stand-in for the GPU shader transition effects (a renderer is not rebuilt): every effect
// draws the new image as it is, through a pass-through pixel shader, while Progress animates as
// the program expects. Only the classes and members MoviePoster uses.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TransitionEffects
{
    public abstract class TransitionEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(TransitionEffect), 0);

        /// <summary>
        /// Progress is registered without a PixelShaderConstantCallback, so its value never reaches
        /// a shader register. In the library, this property feeds shader constant 0, which drives
        /// the transition.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(
            "Progress", typeof(double), typeof(TransitionEffect), new UIPropertyMetadata(0.0));

        // ps_2_0 bytecode of: dcl t0.xy; dcl_2d s0; texld r0, t0, s0; mov oC0, r0 (WPF needs a
        // shader on every ShaderEffect it draws).
        private static readonly uint[] PassThrough =
        {
            0xFFFF0200,
            0x0200001F, 0x80000000, 0xB0030000,
            0x0200001F, 0x90000000, 0xA00F0800,
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,
            0x02000001, 0x800F0800, 0x80E40000,
            0x0000FFFF
        };

        private static readonly PixelShader Shader = CreateShader();

        protected TransitionEffect()
        {
            PixelShader = Shader;
            UpdateShaderValue(InputProperty);
        }

        public string Name { get; set; }

        /// <summary>
        /// OldImage is a plain property that no sampler register reads, so the outgoing image is
        /// never drawn. In the library, it is a dependency property bound to sampler 1 and blended
        /// with Input.
        /// </summary>
        public Brush OldImage { get; set; }

        private static PixelShader CreateShader()
        {
            byte[] bytes = new byte[PassThrough.Length * 4];
            Buffer.BlockCopy(PassThrough, 0, bytes, 0, bytes.Length);
            PixelShader shader = new PixelShader();
            shader.SetStreamSource(new MemoryStream(bytes));
            if (shader.CanFreeze)
            {
                shader.Freeze();
            }
            return shader;
        }
    }

    public abstract class RandomizedTransitionEffect : TransitionEffect
    {
        /// <summary>
        /// RandomSeed is only stored here. The library's randomized effects pass it to their shader
        /// as a constant.
        /// </summary>
        public double RandomSeed { get; set; }
    }

    public class FadeTransitionEffect : TransitionEffect { }
    public class ShrinkTransitionEffect : TransitionEffect { }
    public class BlindsTransitionEffect : TransitionEffect { }
    public class CloudRevealTransitionEffect : RandomizedTransitionEffect { }
    public class RandomCircleRevealTransitionEffect : RandomizedTransitionEffect { }
    public class WaveTransitionEffect : TransitionEffect { }
    public class RadialWiggleTransitionEffect : TransitionEffect { }
    public class BloodTransitionEffect : RandomizedTransitionEffect { }
    public class CircleStretchTransitionEffect : TransitionEffect { }
    public class DisolveTransitionEffect : RandomizedTransitionEffect { }
    public class DropFadeTransitionEffect : RandomizedTransitionEffect { }
    public class RotateCrumbleTransitionEffect : RandomizedTransitionEffect { }
    public class WaterTransitionEffect : RandomizedTransitionEffect { }
    public class CrumbleTransitionEffect : RandomizedTransitionEffect { }
    public class RadialBlurTransitionEffect : TransitionEffect { }
    public class CircularBlurTransitionEffect : TransitionEffect { }
    public class PixelateTransitionEffect : TransitionEffect { }
    public class PixelateInTransitionEffect : TransitionEffect { }
    public class PixelateOutTransitionEffect : TransitionEffect { }
    public class MostBrightTransitionEffect : TransitionEffect { }
    public class LeastBrightTransitionEffect : TransitionEffect { }
    public class SaturateTransitionEffect : TransitionEffect { }
    public class RippleTransitionEffect : TransitionEffect { }

    public class CircleRevealTransitionEffect : TransitionEffect
    {
        public double FuzzyAmount { get; set; }
    }

    /// <summary>
    /// LineOrigin, LineNormal, LineOffset and FuzzyAmount are only stored, as are CircleReveal's
    /// FuzzyAmount and SlideIn's SlideAmount. The library sends these values to its shaders.
    /// </summary>
    public class LineRevealTransitionEffect : TransitionEffect
    {
        public Point LineOrigin { get; set; }
        public Point LineNormal { get; set; }
        public Point LineOffset { get; set; }
        public double FuzzyAmount { get; set; }
    }

    public class SlideInTransitionEffect : TransitionEffect
    {
        public Point SlideAmount { get; set; }
    }

    // The stand-in draws no swirl, so the twist and band count are not kept.
    public class SwirlTransitionEffect : TransitionEffect
    {
        public SwirlTransitionEffect(double twist) { }
    }

    public class SwirlGridTransitionEffect : TransitionEffect
    {
        public SwirlGridTransitionEffect(double twist) { }
    }

    public class SmoothSwirlGridTransitionEffect : TransitionEffect
    {
        public SmoothSwirlGridTransitionEffect(double twist) { }
    }

    public class BandedSwirlTransitionEffect : TransitionEffect
    {
        public BandedSwirlTransitionEffect(double twist, double frequency) { }
    }
}
