/*
 * Records a run on one row, from nX1 to nX2, tagged with a state value, and compares runs by their
 * start position.
 */
namespace Alleza.Net.QRReaderLib
{
    /// <summary>
    /// originPoint is the region's start: nX1 on row TheY. getPosition returns its x.
    /// </summary>
    public class CuttingRegion
    {
        public Point originPoint;
        public int nState;
        public int nX1;
        public int nX2;

        public CuttingRegion(int TheY, int theState, int theX1, int theX2)
        {
            originPoint.y = TheY;
            originPoint.x = theX1;
            nState = theState;
            nX1 = theX1;
            nX2 = theX2;
        }
        public int getPosition()
        {
            return originPoint.x;
        }
        public int getLength()
        {
            // A plain difference: a run from 10 to 14 has length 4, and the result is negative if
            // nX2 is below nX1.
            return (nX2 - nX1);
        }
        public int distance(CuttingRegion MyCuttingRegion)
        {
            return originPoint.distance(MyCuttingRegion.getPosition());
        }
    }
}
