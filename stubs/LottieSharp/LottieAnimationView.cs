// Stand-in for LottieSharp's LottieAnimationView (animation renderer, not served by any registry here).
// It only tracks whether the animation is playing and draws nothing.
using System.Windows.Controls;

namespace LottieSharp.WPF;

public class LottieAnimationView : UserControl
{
    public bool IsPlaying { get; private set; }

    public void PlayAnimation() => IsPlaying = true;

    public void StopAnimation() => IsPlaying = false;
}
