/*
 * Stand-in for the NAL-NL2 prescription library (NAL-NL2.dll), which is not here.
 * It exports the functions that 376 (NAL_NL2Wrapper, through 136's NalNl2WrapperNative) calls and
 * computes plain targets from the nine air-conduction thresholds it is given (250 Hz to 8 kHz) at
 * the 19 third-octave frequencies of the target set: 0.45 x the loss as gain at 65 dB input, more
 * gain for softer and less for louder input. It is not the NAL-NL2 formula.
 */
#include <math.h>
#include <string.h>

static const double thresholds_hz[9] = { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
static const double targets_hz[19] = { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250,
                                       1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };
static double recdt[9];
static double recdh[9];
static double redd[9];
static double reur[9];
static int experience;
static int bwc_channels;

/* the loss at a target frequency, interpolated on a log-frequency scale from the nine thresholds */
static double loss_at(const double *ac, double hz)
{
    if (hz <= thresholds_hz[0]) return ac[0];
    for (int i = 1; i < 9; i++)
        if (hz <= thresholds_hz[i]) {
            double t = log(hz / thresholds_hz[i - 1]) / log(thresholds_hz[i] / thresholds_hz[i - 1]);
            return ac[i - 1] + (ac[i] - ac[i - 1]) * t;
        }
    return ac[8];
}

static double gain_for(double loss, double level)
{
    double ratio = 1.0 + loss / 80.0;
    double gain = loss * 0.45 + (65 - level) * (1.0 - 1.0 / ratio) - (experience == 0 ? 3 : 0);
    return gain < 0 ? 0 : gain;
}

static void gains(double *out, const double *ac, double level, const double *offset)
{
    for (int i = 0; i < 19; i++) out[i] = gain_for(loss_at(ac, targets_hz[i]), level) + (offset ? loss_at(offset, targets_hz[i]) : 0);
}

int dllVersion(int *major, int *minor) { *major = 1; *minor = 0; return 0; }
void SetAdultChild(int adultChild, int dateOfBirth) { }
void SetExperience(int value) { experience = value; }
void SetCompSpeed(int compSpeed) { }
void SetTonalLanguage(int tonal) { }
void SetGender(int gender) { }

double GainAt_NL2(int freqRequired, int targetType, double *ac, double *bc, double level, int limiting,
                  int channels, int direction, int mic, double *acOther, int noOfAids, int bandWidth,
                  int target, int aidType, int tubing, int vent, int recdMeasType)
{
    double gain = gain_for(loss_at(ac, targets_hz[freqRequired]), level);
    /* coupler and ear-simulator targets (target types 2 and 3) take off the real-ear to coupler difference */
    return targetType >= 2 ? gain - loss_at(recdt, targets_hz[freqRequired]) : gain;
}

int RealEarInsertionGain_NL2(double *reir, double *ac, double *bc, double level, int limiting, int channels,
                             int direction, int mic, double *acOther, int noOfAids)
{
    gains(reir, ac, level, 0);
    return 0;
}

int RealEarAidedGain_NL2(double *reag, double *ac, double *bc, double level, int limiting, int channels,
                         int direction, int mic, double *acOther, int noOfAids)
{
    gains(reag, ac, level, reur);
    return 0;
}

int TccCouplerGain_NL2(double *tcc, double *ac, double *bc, double level, int limiting, int channels,
                       int direction, int mic, int target, int aidType, double *acOther, int noOfAids,
                       int tubing, int vent, int recdMeasType, int *lineType)
{
    double minus[9];
    for (int i = 0; i < 9; i++) minus[i] = -recdt[i];
    gains(tcc, ac, level, minus);
    return 0;
}

int EarSimulatorGain_NL2(double *esg, double *ac, double *bc, double level, int limiting, int channels,
                         int direction, int mic, int target, int aidType, double *acOther, int noOfAids,
                         int tubing, int vent, int recdMeasType, int *lineType)
{
    return TccCouplerGain_NL2(esg, ac, bc, level, limiting, channels, direction, mic, target, aidType,
                              acOther, noOfAids, tubing, vent, recdMeasType, lineType);
}

int getMPO_NL2(double *mpo, int type, double *ac, double *bc, int channels, int limiting)
{
    for (int i = 0; i < 19; i++) mpo[i] = 90 + 0.4 * loss_at(ac, targets_hz[i]);
    return 0;
}

int CrossOverFrequencies_NL2(double *crossOver, int channels, double *ac, double *bc, int *freqInCh)
{
    for (int i = 1; i < channels; i++) crossOver[i - 1] = 125.0 * pow(64.0, (double)i / channels);
    return 0;
}

int CompressionThreshold_NL2(double *ct, int bandWidth, int selection, int wbct, int aidType, int direction,
                             int mic, int *calcCh)
{
    for (int i = 0; i < 19; i++) ct[i] = wbct;
    return 0;
}

int setBWC(int channels, double *crossOver) { bwc_channels = channels; return 0; }

int GetREDDindiv9(double *out, int defValues) { memcpy(out, redd, sizeof redd); return 0; }
int SetREDDindiv9(double *in, int defValues) { memcpy(redd, in, sizeof redd); return 0; }
int GetREURindiv9(double *out, int defValues, int dateOfBirth, int direction, int mic) { memcpy(out, reur, sizeof reur); return 0; }
int SetREURindiv9(double *in, int defValues, int dateOfBirth, int direction, int mic) { memcpy(reur, in, sizeof reur); return 0; }
int GetRECDt_indiv9_NL2(double *out, int measType, int dateOfBirth, int aidType, int tubing, int vent,
                        int earpiece, int coupler, int fittingDepth) { memcpy(out, recdt, sizeof recdt); return 0; }
int SetRECDt_indiv9_NL2(double *in) { memcpy(recdt, in, sizeof recdt); return 0; }
int GetRECDh_indiv9_NL2(double *out, int measType, int dateOfBirth, int aidType, int tubing, int vent,
                        int coupler, int fittingDepth) { memcpy(out, recdh, sizeof recdh); return 0; }
int SetRECDh_indiv9_NL2(double *in) { memcpy(recdh, in, sizeof recdh); return 0; }
