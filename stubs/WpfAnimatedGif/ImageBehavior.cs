// Stand-in for WpfAnimatedGif's ImageBehavior, which NuGet does not serve here: plays the frames
// of a GIF on an Image, with only the member the station calls.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static void SetAnimatedSource(Image image, ImageSource source)
        {
            image.Source = source;
            BitmapImage bitmap = source as BitmapImage;
            if (bitmap == null || bitmap.UriSource == null)
                return;

            GifBitmapDecoder decoder = new GifBitmapDecoder(bitmap.UriSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count < 2)
                return;

            // One frame every 100 ms, repeated for as long as the image is shown.
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += TimeSpan.FromMilliseconds(100);
            }
            animation.Duration = time;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            image.BeginAnimation(Image.SourceProperty, animation);
        }
    }
}
