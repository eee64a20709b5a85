using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace GalreTo.Modeler.Controls
{
    /// <summary>
    /// A double animation whose progress follows an exponential curve: EaseIn starts slowly,
    /// EaseOut ends slowly, EaseInOut does both; Exponent sets how strong the curve is.
    /// </summary>
    internal class ExponentialDoubleAnimation : DoubleAnimationBase
    {
        public ExponentialDoubleAnimation()
        {
        }

        public ExponentialDoubleAnimation(double from, double to, double exponent, EdgeBehavior edgeBehavior, double milliseconds)
        {
            From = from;
            To = to;
            Exponent = exponent;
            EdgeBehavior = edgeBehavior;
            Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
        }

        public double From { get; set; }

        public double To { get; set; }

        public double Exponent { get; set; }

        public EdgeBehavior EdgeBehavior { get; set; }

        protected override double GetCurrentValueCore(double defaultOriginValue, double defaultDestinationValue, AnimationClock animationClock)
        {
            double time = animationClock.CurrentProgress ?? 0;
            double progress;
            switch (EdgeBehavior)
            {
                case EdgeBehavior.EaseIn:
                    progress = EaseIn(time);
                    break;
                case EdgeBehavior.EaseInOut:
                    progress = time < 0.5 ? EaseIn(time * 2) / 2 : 0.5 + EaseOut((time - 0.5) * 2) / 2;
                    break;
                default:
                    progress = EaseOut(time);
                    break;
            }
            return From + (To - From) * progress;
        }

        private double EaseIn(double time)
        {
            return (Math.Exp(Exponent * time) - 1) / (Math.Exp(Exponent) - 1);
        }

        private double EaseOut(double time)
        {
            return 1 - EaseIn(1 - time);
        }

        protected override Freezable CreateInstanceCore()
        {
            ExponentialDoubleAnimation animation = new ExponentialDoubleAnimation();
            animation.From = From;
            animation.To = To;
            animation.Exponent = Exponent;
            animation.EdgeBehavior = EdgeBehavior;
            return animation;
        }
    }
}
