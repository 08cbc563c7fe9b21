// Stand-in for Unity.Mathematics (Unity math library): the column-major 4x4 matrix.
namespace Unity.Mathematics
{
    public struct double4x4
    {
        public double4 c0;
        public double4 c1;
        public double4 c2;
        public double4 c3;

        public double4x4(double4 c0, double4 c1, double4 c2, double4 c3)
        {
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            this.c3 = c3;
        }
    }
}
