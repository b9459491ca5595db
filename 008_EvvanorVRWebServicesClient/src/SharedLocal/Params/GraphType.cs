/*
 * Names four graph shapes numbered 0 to 3.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public enum GraphType
    {
        Sinusoid = 0,
        Trapezoid = 1,
        Square = 2,
        SquaredSinus = 3,

        /// <summary>
        /// The extra spellings reuse those four values, so each one parses to the same member.
        /// </summary>
        SINUSOIDAL = Sinusoid,
        Senudoids = Sinusoid,
        TRAPEZOIDAL = Trapezoid,
        Trapezois = Trapezoid,
        SQUARE = Square,
    }
}
