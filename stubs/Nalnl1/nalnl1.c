/*
 * Stand-in for the NAL-NL1 prescription library (Nalnl1.dll), which is not here.
 * It exports the functions that 136 (FittingRules.ThirdParty.Native) imports and computes
 * plain targets from the thresholds it is given: half the hearing loss as gain at 65 dB input,
 * more gain for softer and less for louder input (compression ratio growing with the loss).
 * It is not the NAL-NL1 formula.
 */
#include <math.h>
#include <string.h>

static double recd[16];
static double redd[9];
static double reur[9];
static int bwc_channels;

static double gain_for(double loss, int level)
{
    double ratio = 1.0 + loss / 100.0;
    double gain = loss * 0.5 + (65 - level) * (1.0 - 1.0 / ratio);
    return gain < 0 ? 0 : gain;
}

/* the loss at a point of the 19-point target set, interpolated from the nine thresholds */
static double loss_at(const int *ac, int index)
{
    double pos = index * 8.0 / 18.0;
    int low = (int)pos;
    if (low >= 8) return ac[8];
    return ac[low] + (ac[low + 1] - ac[low]) * (pos - low);
}

int dllVersion(int *major, int *minor)
{
    *major = 1;
    *minor = 0;
    return 0;
}

int RealEarInsertionGain(double *reir, int *ac, int *bc, int level, int limiting, int channels,
                         int direction, int mic, int *acOther, int noOfAids)
{
    for (int i = 0; i < 9; i++) reir[i] = gain_for(ac[i], level);
    return 0;
}

int RealEarAidedGain(double *reag, int *ac, int *bc, int level, int direction, int mic, int limiting,
                     int channels, int *acOther, int noOfAids, int useLevel, int userLevel)
{
    for (int i = 0; i < 9; i++) reag[i] = gain_for(ac[i], level) + reur[i];
    return 0;
}

int TccCouplerGain(double *tcc, int *ac, int *bc, int level, int direction, int mic, int limiting,
                   int channels, int target, int aidType, int *acOther, int noOfAids, int useLevel,
                   int userLevel, int tubing, int vent, int recdMeasType, int *lineType)
{
    for (int i = 0; i < 9; i++) tcc[i] = gain_for(ac[i], level) - recd[i];
    return 0;
}

int GainAt(double *gain, int level, int channels, int bandWidth, int selection, int *centreFreq,
           int *ac, int *bc, int direction, int mic, int limiting, int target, int aidType,
           int *acOther, int noOfAids, int tubing, int vent, int recdMeasType)
{
    gain[0] = gain_for(ac[0], level);
    for (int i = 1; i <= channels; i++)
        if (centreFreq[i] > 0) gain[i] = gain_for(loss_at(ac, centreFreq[i]), level);
    return 0;
}

int getMPO(double *mpo, int type, int *ac, int *bc, int channels, int limiting)
{
    for (int i = 0; i < 9; i++) mpo[i] = 90 + 0.4 * ac[i] - (type == 1 ? recd[i] : 0);
    return 0;
}

int CrossOverFrequencies(double *crossOver, int channels, int *ac, int *bc, int *freqInCh)
{
    for (int i = 1; i < channels; i++) crossOver[i - 1] = 250.0 * pow(32.0, (double)i / channels);
    return 0;
}

int CompressionThreshold(double *ct, int bandWidth, int selection, int wbct, int aidType, int direction,
                         int mic, unsigned char *calcCh)
{
    for (int i = 0; i < 9; i++) ct[i] = wbct;
    return 0;
}

int setBWC(int channels, double *crossOver)
{
    bwc_channels = channels;
    return 0;
}

int GetRECDindiv9(double *out, int measType, int valueUse, int dateOfBirth, int aidType, int tubing, int vent)
{
    memcpy(out, recd, sizeof recd);
    return 0;
}

int GetREDDindiv9(double *out, int defValues)
{
    memcpy(out, redd, sizeof redd);
    return 0;
}

int GetREURindiv9(double *out, int defValues, int dateOfBirth, int direction, int mic)
{
    memcpy(out, reur, sizeof reur);
    return 0;
}

int SetRECDindiv9(double *in)
{
    memcpy(recd, in, sizeof recd);
    return 0;
}

int SetREDDindiv9(double *in, int defValues)
{
    memcpy(redd, in, sizeof redd);
    return 0;
}

int SetREURindiv9(double *in, int defValues, int dateOfBirth, int direction, int mic)
{
    memcpy(reur, in, sizeof reur);
    return 0;
}
