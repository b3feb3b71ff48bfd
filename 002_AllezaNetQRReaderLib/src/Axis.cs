/*
 * Maps module-grid offsets to image coordinates in fixed point, where sin, cos and modulePitch are
 * scaled by 2^DECIMAL_POINT. translate scales an offset by the pitch, rotates it by the stored
 * angle and adds origin. The overloads that take an origin or a pitch store it in the fields
 * first, so it stays in effect for later calls.
 */
namespace Alleza.Net.QRReaderLib
{
    public class Axis
    {
        public int DECIMAL_POINT;
        public int sin;
        public int cos;
        public int modulePitch;
        public Point origin;

        public Axis(int myDECIMAL_POINT)
        {
            DECIMAL_POINT = myDECIMAL_POINT;
        }
        public Axis(int[] angle, int TheModulePitch, int myDECIMAL_POINT)
        {
            DECIMAL_POINT = myDECIMAL_POINT;
            // angle holds sin first, then cos, both already scaled.
            sin = angle[0];
            cos = angle[1];
            modulePitch = TheModulePitch;
        }
        public void setOrigin(Point TheOrigin)
        {
            origin = TheOrigin;
        }
        public void setModulePitch(int TheModulePitch)
        {
            modulePitch = TheModulePitch;
        }
        public Point translate(int moveX, int moveY)
        {
            int myDECIMAL_POINT = DECIMAL_POINT;

            Point newPoint = new Point();
            // Example with DECIMAL_POINT 4: pitch 32 (2.0) and moveX 3 give 96 >> 4 = 6. With cos
            // 16 and sin 0 the rotated x is (6*16) >> 4 = 6 before the origin is added.
            int tempX = (moveX == 0) ? (0) : ((modulePitch * moveX) >> myDECIMAL_POINT);
            int tempY = (moveY == 0) ? (0) : ((modulePitch * moveY) >> myDECIMAL_POINT);
            newPoint.translate((tempX * cos - tempY * sin) >> myDECIMAL_POINT, (tempX * sin + tempY * cos) >> myDECIMAL_POINT);
            newPoint.translate(origin.x, origin.y);
            return newPoint;
        }
        public Point translate(Point offset)
        {
            int moveX = offset.x;
            int moveY = offset.y;
            return translate(moveX, moveY);
        }
        public Point translate(Point origin, Point offset)
        {
            setOrigin(origin);
            int moveX = offset.x;
            int moveY = offset.y;
            return translate(moveX, moveY);
        }
        public Point translate(Point origin, int moveX, int moveY)
        {
            setOrigin(origin);
            return translate(moveX, moveY);
        }
        public Point translate(Point origin, int modulePitch, int moveX, int moveY)
        {
            setOrigin(origin);
            setModulePitch(modulePitch);
            return translate(moveX, moveY);
        }
    }
}
