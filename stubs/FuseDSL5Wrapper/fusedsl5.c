/*
 * Stand-in for the DSL v5 prescription library (FuseDSL5Wrapper.dll), which is not here.
 * It exports the functions that 229's FuseDsl5Wrapper and 136's FuseDsl5WrapperNative call
 * (cdecl, double arrays of 9 audiometric frequencies, 10 for RECD/REUG). It computes plain values
 * from its inputs, not the DSL v5 formula: thresholds in ear-canal SPL are the hearing levels
 * plus a fixed 10 dB; the upper limit is the one given, or 100 dB SPL plus a quarter of the
 * threshold; the real-ear output target maps the input range 20-100 dB SPL linearly onto the
 * range from threshold to upper limit; the MPO is the upper limit; RECD and REUG are the measured
 * ones when given, else 5 dB and 2 dB; the 2cc coupler lies the RECD below the ear.
 */
#define POINTS 9
#define REM_POINTS 10

static double thresholds[POINTS], bone[POINTS], ucl[POINTS];
static double measured_recd[REM_POINTS], measured_reug[REM_POINTS];
static short recd_measured, reug_measured, output_format;

enum { REAR, REAG, REIG, COUPLER_GAIN, COUPLER_SPL };

static void copy(double *to, const double *from, int count)
{
    for (int i = 0; i < count; i++) to[i] = from[i];
}

static double recd(int i) { return recd_measured ? measured_recd[i] : 5.0; }
static double reug(int i) { return reug_measured ? measured_reug[i] : 2.0; }
static double spl_threshold(int i) { return thresholds[i] + 10.0; }
static double upper_limit(int i) { return ucl[i] > 0 ? ucl[i] : 100.0 + spl_threshold(i) / 4.0; }

static double rear_target(int i, short input_level)
{
    double low = spl_threshold(i), high = upper_limit(i);
    double share = (input_level - 20.0) / 80.0;
    if (share < 0) share = 0;
    if (share > 1) share = 1;
    return low + share * (high > low ? high - low : 0);
}

void SetAge(double ageInMonths) { (void)ageInMonths; }
void SetBinaural(short binaural) { (void)binaural; }
void SetCircuitType(int circuitType) { (void)circuitType; }
void SetClientType(int clientType) { (void)clientType; }
void SetTransducerType(int transducer) { (void)transducer; }
void SetHiStyle(int hiStyle) { (void)hiStyle; }
void SetProgramType(short programType) { (void)programType; }
void SetMeasuredIn(short measuredIn) { (void)measuredIn; }
void SetnHLeHLData(double *nHLToeHL) { (void)nHLToeHL; }
void SetREUGProcedureType(short type) { reug_measured = type != 0; }
void SetRECDProcedureType(short type) { recd_measured = type != 0; }
void SetVerificationOutputFormat(short format) { output_format = format; }
void SetThresholdData(double *data) { copy(thresholds, data, POINTS); }
void SetBctData(double *data) { copy(bone, data, POINTS); }
void SetUpperLimitData(double *data) { copy(ucl, data, POINTS); }
void SetMeasuredRECDData(double *data) { copy(measured_recd, data, REM_POINTS); }
void SetMeasuredREUGData(double *data) { copy(measured_reug, data, REM_POINTS); }

void GetEstimatedRECD(double *out, short type) { for (int i = 0; i < REM_POINTS; i++) out[i] = type ? measured_recd[i] : 5.0; }
void GetEstimatedREUG(double *out, short type) { for (int i = 0; i < REM_POINTS; i++) out[i] = type ? measured_reug[i] : 2.0; }
void GetAdjustedThreasold(double *out) { copy(out, thresholds, POINTS); }
void GetThreasoldsIndbSPL(double *out) { for (int i = 0; i < POINTS; i++) out[i] = spl_threshold(i); }
void Get2ccThreasoldsIndbSPL(double *out) { for (int i = 0; i < POINTS; i++) out[i] = spl_threshold(i) - recd(i); }
void GetEstimatedUCL(double *out) { for (int i = 0; i < POINTS; i++) out[i] = upper_limit(i); }
void GetEstimated2ccUCL(double *out) { for (int i = 0; i < POINTS; i++) out[i] = upper_limit(i) - recd(i); }
void GetAdjustedUpperLimit(double *out) { GetEstimatedUCL(out); }

void GenerateREARTargetCurvesByInputLevel(double *out, short level, short signal)
{
    (void)signal;
    for (int i = 0; i < POINTS; i++) out[i] = rear_target(i, level);
}

void GenerateTargetCurvesByInputLevel(double *out, short level, short signal)
{
    (void)signal;
    for (int i = 0; i < POINTS; i++)
    {
        double rear = rear_target(i, level);
        switch (output_format)
        {
        case REAG: out[i] = rear - level; break;
        case REIG: out[i] = rear - level - reug(i); break;
        case COUPLER_GAIN: out[i] = rear - recd(i) - level; break;
        case COUPLER_SPL: out[i] = rear - recd(i); break;
        default: out[i] = rear; break;
        }
    }
}

void Generate2ccCouplerGain(double *out, short level, short signal)
{
    (void)signal;
    for (int i = 0; i < POINTS; i++) out[i] = rear_target(i, level) - recd(i) - level;
}

void GenerateMPO(double *out, short level, short signal)
{
    (void)level;
    (void)signal;
    for (int i = 0; i < POINTS; i++) out[i] = output_format >= COUPLER_GAIN ? upper_limit(i) - recd(i) : upper_limit(i);
}
