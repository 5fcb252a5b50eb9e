/*
 * Stand-in for the DSL prescription library (DSL32v42.dll), which is not here.
 * It exports the four functions that 376 (DSL, through 136's DslWrapperNative) calls, with the
 * DataRecord layout 136 declares (41 one-byte conversion characters, then 10 shorts in tenths of
 * a dB). It computes plain values from its inputs: thresholds in ear-canal SPL with a fixed
 * HL-to-SPL step, an upper limit estimated from the threshold, outputs that map the input range
 * 20-100 dB SPL linearly onto the range from threshold to upper limit, and a speech spectrum
 * falling 3 dB a band. It is not the DSL formula.
 */
#define BANDS 10

typedef struct
{
    char Conversion[41];
    short Values[BANDS];
} DataRecord;

static const short hl_to_spl = 100;   /* 10 dB */
static const short re_to_2cc = 50;    /* 5 dB */

static short clamp(int value, int low, int high)
{
    return (short)(value < low ? low : value > high ? high : value);
}

int CalcThreshold(short monthsOld, short xducerType, short xformType, short haType, short haXformType,
                  DataRecord *thOrLdl, DataRecord *hlToSplUnCorr, DataRecord *reTo2ccUnCorr,
                  DataRecord *reOMin, DataRecord *coupMap)
{
    for (int i = 0; i < BANDS; i++)
    {
        hlToSplUnCorr->Values[i] = hl_to_spl;
        reTo2ccUnCorr->Values[i] = re_to_2cc;
        reOMin->Values[i] = thOrLdl->Values[i] + hl_to_spl;
        coupMap->Values[i] = reOMin->Values[i] - re_to_2cc;
    }
    return 0;
}

int CalcUpperLimit(short monthsOld, short xducerType, short haType, short haXformType,
                   DataRecord *reMap, DataRecord *reTo2ccUnCorr, DataRecord *reUl, DataRecord *coupUl)
{
    for (int i = 0; i < BANDS; i++)
    {
        /* 100 dB SPL plus a quarter of the threshold, as a plain upper-limit estimate */
        reUl->Values[i] = clamp(1000 + reMap->Values[i] / 4, 0, 1400);
        coupUl->Values[i] = reUl->Values[i] - reTo2ccUnCorr->Values[i];
    }
    return 0;
}

int CalcOutput(short monthsOld, short haType, short haXformType, short prescType, short ltassType,
               short idrType, short ctType, DataRecord *inputLevel, DataRecord *expo,
               DataRecord *reTo2ccXform, DataRecord *reOMin, DataRecord *reOMax, DataRecord *reUl,
               DataRecord *reOut, DataRecord *coupOut)
{
    for (int i = 0; i < BANDS; i++)
    {
        int threshold = reOMin->Values[i];
        int limit = reOMax->Values[i] > threshold ? reOMax->Values[i] : reUl->Values[i];
        int input = clamp(inputLevel->Values[i], 200, 1000);
        reTo2ccXform->Values[i] = re_to_2cc;
        reOut->Values[i] = clamp(threshold + (input - 200) * (limit - threshold) / 800, 0, 1400);
        coupOut->Values[i] = reOut->Values[i] - re_to_2cc;
    }
    return 0;
}

int GetSpeechSpectrum(short ltass, DataRecord *spectrum)
{
    for (int i = 0; i < BANDS; i++)
        spectrum->Values[i] = 600 - 30 * i;
    return 0;
}
