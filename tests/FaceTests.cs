/*
 * Checks face detection on drawn pictures: a card with a 70 by 90 skin-coloured oval at (40, 50)
 * on a 320 by 200 white background, and a page of lines with no face. One overload returns a
 * cropped bitmap and its pixel area, the other a rectangle wider than the oval. PrinoDex is
 * expected to give a comparable crop.
 */
using System.Drawing;
using Xunit;
using ZalteTorClass = ZalteTor.ZalteTor;

namespace Tests
{
    public class FaceTests
    {
        private readonly ZalteTorClass _zalteTor = new ZalteTorClass();

        [Fact]
        public void DetectFaceCropsTheFaceOfACard()
        {
            Bitmap face = null;
            // -1 marks "not set"; when no face is found, both ref arguments keep their values.
            long area = -1;
            _zalteTor.DetectFace(Pictures.Card(), ref face, ref area);
            Assert.NotNull(face);
            Assert.InRange(face.Width, 66, 72);
            Assert.InRange(face.Height, 86, 92);
            Assert.Equal(face.Width * face.Height, area);
            // 224 is the red channel of the skin colour drawn in Pictures.Card, so the centre of
            // the crop lies inside the oval.
            Assert.Equal(224, face.GetPixel(face.Width / 2, face.Height / 2).R);

            Bitmap none = null;
            long noArea = -1;
            _zalteTor.DetectFace(Pictures.Lines(), ref none, ref noArea);
            Assert.Null(none);
            Assert.Equal(-1, noArea);
        }

        [Fact]
        public void DetectFaceGivesTheWidenedFaceRectangle()
        {
            var rect = new Rectangle();
            Assert.True(_zalteTor.DetectFace(Pictures.Card(), ref rect));
            // The oval spans x 40 to 110 and y 50 to 140. The rectangle reaches beyond it on every
            // side, about 104 by 148 starting near (23, 20).
            Assert.InRange(rect.X, 20, 26);
            Assert.InRange(rect.Y, 18, 23);
            Assert.InRange(rect.Width, 100, 108);
            Assert.InRange(rect.Height, 145, 152);

            var none = new Rectangle();
            Assert.False(_zalteTor.DetectFace(Pictures.Lines(), ref none));

            // A face cut by the left edge is found only by the upside-down search.
            var edge = new Rectangle();
            _zalteTor.DetectFace(Pictures.Card(faceX: -5), ref edge);
            Assert.InRange(edge.Y, 18, 23);
            Assert.InRange(edge.Height, 145, 152);
        }

        [Fact]
        public void PrinoDexHandsOnToTheFaceCrop()
        {
            Bitmap face = null;
            long area = 0;
            new PrinoDex.PrinoDex(false).DetectFace(Pictures.Card(), ref face, ref area);
            Assert.NotNull(face);
            // The oval's bounding box is 6300 pixels, so a crop over 5000 means most of the face
            // was kept.
            Assert.True(area > 5000);
        }
    }
}
