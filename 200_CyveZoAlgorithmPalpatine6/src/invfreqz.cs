/*
 * Fits a discrete-time rational model b/a to complex frequency-response samples g taken at
 * frequencies w, with per-frequency weights wf, and writes the result into the aCoeff and bCoeff
 * fields. my_invfreqz builds one shared matrix of exponentials, one row per power and one column
 * per frequency. It then runs one of three fitting styles, each solving for a single estimate
 * vector laid out as [free a coefficients; b coefficients] under the box bounds d_ab_lo..d_ab.
 * StabilizePoles is called by the iterative styles to pull denominator roots inside max_abs_pole
 * and clamp oversized coefficients, after which the numerator is refitted with the denominator
 * held fixed. The idx_a and init_vector fields are read as inputs, so they must be set before the
 * call.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Globalization;
using System.Linq;

namespace CyveZo.Algorithm.Palpatine6
{
    public class invfreqz
    {
        /// <summary>
        /// Denominator result: index 0 is fixed at 1 and positions idx_a_1 take the fitted free
        /// coefficients, for na + 1 entries in all.
        /// </summary>
        public Vector aCoeff;
        /// <summary>
        /// Numerator result: nb + 1 + nk entries, where only positions nk upward receive fitted
        /// values and the first nk are left as the new Vector created them.
        /// </summary>
        public Vector bCoeff;
        /// <summary>
        /// Optional starting estimate in the same [a; b] layout as the solver vector. IWLSQP uses
        /// only its first na entries to build initial weights, and IGN uses it directly as the
        /// first estimate.
        /// </summary>
        public Vector init_vector;
        public bool shutup; // : logical flag to disable the final checks of the result
        /// <summary>
        /// Selects which denominator powers are free. A stride of 0 is taken as unset and is
        /// replaced by 0..na-1 at the start of my_invfreqz.
        /// </summary>
        public slice idx_a { get; set; }

        /// <summary>
        /// Shared log used for the warnings and errors written before the fitting code throws.
        /// </summary>
        private MatlabScriptWriter log = MatlabScriptWriter.GetInstance;

        /* Global algorithm defaults */
        public double max_absval_a = 1.980000;
        /// <summary>
        /// The numerator is bounded only by the largest double.
        /// </summary>
        public double max_absval_b = 1.7976931348623157E+308; /* largest double */
        /// <summary>
        /// Outer iteration count for IWLSQP and the Gauss-Newton loop in IGN.
        /// </summary>
        public int max_iter = 20;
        /// <summary>
        /// Number of consecutive Gauss-Newton iterations without a lower cost before IGN stops.
        /// </summary>
        public int max_fail = 5;
        /// <summary>
        /// An estimate counts as stable only when every root of a is strictly below this magnitude.
        /// StabilizePoles uses it as the radius to enforce.
        /// </summary>
        public double max_abs_pole = 0.97;
        /// <summary>
        /// IGN stops once the Gauss-Newton step norm falls below this value.
        /// </summary>
        public double tol = 0.005000;

        public void my_invfreqz(ComplexVector g, Vector w, int nb, int na, int nk, Vector wf, FreqStyle fstyle)
        {
// ===================================================================================
// Identify the discrete time transfer function b/a by a weighted equation-error
// method, i.e., minimize norm(e), where e is a column vector of the equation errors,
//
// E(jw)*A(jw) = B(jw),
//
// in the least squares sense with respect to all parameters, with bounded
// coefficients and stable poles.
// 
// Input arguments;
// G : a column vector of the transfer function of the system, whose
//    elements are collected by frequencies, i.e. G=[H(w1);H(w2);...H(wN)]
// W : a column vector of the frequencies where 
//    W=[w1;w2;...wN] (in rad/sample, within [0,pi])
// nb : the desired order of the numerator polynomial
// na : the desired order of the denominator polynomial
// nk :  the input delay, i.e., the numerator begins with zero of nk-1 order
// wf : the weighting of each frequency
//   
// Results;
// bCoeff : the numerator of the identified transfer function
// aCoeff : the denominator of the identified transfer function
// ===================================================================================      
            var maarate=0.5;

            // A default slice has stride 0, which is why stride is the test for whether the caller
            // set idx_a.
            if (idx_a.stride == 0) {
                idx_a = slice.init(0,na,1);
            }

            // Passed to realATxA on the main normal matrices. It also switches on pole
            // stabilization of each line-search candidate in IGN.
            bool proj=true;
            
            // Numerator powers run from nk to nk + nb, which is nb + 1 entries. For example, nb =
            // 2 and nk = 1 gives powers 1, 2 and 3.
            var idx_b = slice.init(nk, nb+1,1);
            // From here on, nb means the number of numerator coefficients, so the numerator part
            // of the solution vector starts at offset na with length nb.
            nb = nb + 1;        /* b(s) has a constant term */
            
            if (g.Length != (w.Length))
            {
                throw new ArgumentException("The lengths of H and W must coincide");
            }

            if (wf.Length != w.Length)
            {
                throw new ArgumentException("The lengths of Wt and W must coincide");
            }
           
            // The result of Matlab.any is turned into a bool by parsing its string form.
            if (bool.Parse(Matlab.any(w > Math.PI | w < 0).ToString()))
            {
                throw new ArgumentException("W has values outside the interval [0,pi]");
            }
            
            // Highest power needed for either polynomial. With nk = 1 and the original nb = 2,
            // idx_b.Max() is 3, so nt = max(4, na).
            var nt = Math.Max(Convert.ToInt32(idx_b.Max()) + 1, na);

            // Free-coefficient positions inside the full a vector, shifted by one because position
            // 0 holds the fixed leading 1.
            var idx_a_1 = slice.init(idx_a.start+1,idx_a.size,idx_a.stride);

            // Row k, for k = 0..nt, is Matlab.exp of real2imag(k) times the frequency row, giving
            // one column per frequency. Every method below evaluates a or b at all frequencies by
            // taking a row combination of this matrix.
            var comp_by_jwm = Matlab.exp(Matlab.transpose(Matlab.real2imag(Matlab.linspace(0, nt, nt + 1))) * Matlab.reshape(w, 1, w.Length));
            // Upper bounds in the solution layout: na entries of max_absval_a followed by nb
            // entries of max_absval_b.
            var d_ab = Matlab.valcat(new Vector(na, max_absval_a), new Vector(nb, max_absval_b));
            // The lower bounds mirror the upper ones, so each coefficient is bounded by a
            // symmetric box.
            var d_ab_lo = -d_ab;

            switch (fstyle)
            {
                case FreqStyle.LSQP:

                    {
                        // With na = 0 there are no free denominator terms and E stays null.
                        ComplexMatrix E = null;
                        if (na > 0)
                        {
                            var E2=new ComplexMatrix(comp_by_jwm.ColumnCount,idx_a.size);
                            for (var i = 0; i < idx_a.size; i++){
                                // Column i is the row for power 1 + idx_a[i]. Power 0 is excluded
                                // because the leading 1 of a is not estimated.
                                E2.SetColumnVector (comp_by_jwm.GetRowVector(1 + idx_a[i]),i);
                            }
                            E = E2;
                            
                            // Scaling by g makes these columns the G·A terms of the equation
                            // error, minus the constant term.
                            E.MultiplyInplace(g);
                        }

                        ComplexMatrix F = new ComplexMatrix(comp_by_jwm.ColumnCount, nb);
                        for (int i = 0; i< nb;i++){
                            // The numerator basis uses powers nk .. nk+nb-1, and the negation
                            // below puts B on the opposite side from G·A.
                            F.SetColumnVector(comp_by_jwm.GetRowVector(nk + (i)),i);
                        }
                        F *= -1;
                        
                        var EF = Matlab.horzcat(E, F); //F = [E F] ;
                        // Frequency weights are applied to every row before the real normal
                        // equations are formed.
                        EF.MultiplyInplace(wf);
                        var EFr = EF.realATxA(proj);
                        // The term from a's leading 1, g·1, is moved to the right-hand side, which
                        // is why the target is -g.
                        var Y = g*-1;
                        var Yw = Y * wf;
                        var FTw = EF.realAconjxBdT(Yw);
                        FTw *= -1;

                        var _qp = new Qld();

                        // A single bounded solve over all na + nb unknowns, using the box
                        // d_ab_lo..d_ab. The result is read from x.
                        _qp.Solve(EFr, FTw.GetColumnVector(0), null, null, 0, d_ab_lo, d_ab);

                        aCoeff = new Vector(1 + na);
                        aCoeff[0] = 1;
                        if (na > 0)
                        {
                            // The first na solution entries go to the free denominator positions,
                            // and the rest go to the numerator, which starts at nk.
                            aCoeff[idx_a_1] = _qp.x[slice.init(0, na, 1)];
                        }
                        bCoeff = new Vector(nb + nk);
                        bCoeff[slice.init(nk, nb, 1)] =_qp.x[slice.init(na, nb, 1)];
                    }
                    break;

                case FreqStyle.IWLSQP:
                    {
                        ComplexMatrix E = null;
                        if (na > 0)
                        {
                            var E2 = new ComplexMatrix(comp_by_jwm.ColumnCount, idx_a.size);
                            for (var i = 0; i < idx_a.size; i++)
                            {
                                E2.SetColumnVector(comp_by_jwm.GetRowVector(1 + idx_a[i]), i);
                            }
                            E = E2;

                            E.MultiplyInplace(g);
                        }

                        var F = new ComplexMatrix(comp_by_jwm.ColumnCount, nb);
                        for (int i = 0; i < nb; i++)
                        {
                            F.SetColumnVector(comp_by_jwm.GetRowVector(nk + (i)), i);
                        }
                        F.MultiplyInplace(-1 );

                        var EF = Matlab.horzcat(E, F); //F = [E F] ;

                        // The working weights start as a copy of wf.
                        var initVector = new Vector((double[])wf);
                        var apos = slice.init(0, idx_a.size + 1, 1);
                        // With a starting guess, each weight is divided by |A| of that guess at
                        // its frequency, evaluated from rows 0..na of the exponential matrix. This
                        // turns the first equation-error fit toward output-error scaling.
                        if (!Matlab.isempty(init_vector))
                        {
                            var a2 = new Vector(na + 1);
                            a2[0] = 1.0;
                            a2[slice.init(1, na,1)] = init_vector[slice.init(0, na,1)];

                            var sample_est = ComplexMatrix.Create(a2) * comp_by_jwm.GetMatrix(apos.Select(q => (int)q).ToArray());
                            var sample_est_row = sample_est.GetRowVector(0);
                            initVector /= Matlab.abs(sample_est_row);
                        }
                        else
                        {
                            // Without a guess, the plain weights are used.
                            initVector = wf;
                        }

                        var a = new Vector(na + 1);
                        a[0] = 1;
                        // Starting at MaxValue means the first candidate that is bounded and
                        // stable is always kept.
                        var cost = Double.MaxValue;

                        Vector est_min = null;
                        var qp = new Qld();
                        for (var iter = 0; iter < max_iter; iter++)
                        {
                            // Each iteration re-forms the weighted least-squares system with the
                            // current weights and re-solves it from scratch.
                            var EFv = EF * initVector;
                            
                            var EFr = EFv.realATxA(proj);
                            var Yv = g * -1 * initVector;
                            var FTw = EFv.realAconjxBdT(Yv);
                            FTw *= -1;

                            qp.Solve(EFr, FTw.GetColumnVector(0), null, null, 0, d_ab_lo, d_ab);

                            // If the solve returns nothing, the diagonal is raised by 1e-5 times
                            // its largest entry and the solve is retried. A largest diagonal of
                            // 200 adds 0.002.
                            if (Matlab.isempty(qp.x))
                            {
                                log.Write("Warning", Properties.Resources.QuadProgFailed);
                                var maxDiag = Matlab.max(Matlab.diag(EFr)) * 1E-5;
                                var maxDiagI = Matlab.eye(EFr.RowCount);
                                maxDiagI *= maxDiag;
                                EFr += maxDiagI;
                                qp.Solve(EFr, FTw.GetColumnVector(0), null, null, 0, d_ab_lo, d_ab);
                            }
                            Vector est = qp.x;

                            // This uses gentler goals than IGN: bad poles are moved to
                            // 0.99·max_abs_pole and bad coefficients are clamped to
                            // 0.999·max_absval_a.
                            StabilizePoles(est[slice.init(0, na, 1)], idx_a, max_abs_pole, max_absval_a, .99, .999, out Vector a_1, out bool stabWasNeeded, out bool stabFailed);
                            if (stabWasNeeded && !stabFailed)
                            {
                                // The stabilized a replaces the estimate. Then only b is refitted
                                // by a Cholesky solve of the weighted fit of B to A·g, so the
                                // numerator matches the new denominator.
                                est[slice.init(0, na, 1)] = a_1[idx_a_1];
                                a[slice.init(1, na, 1)] = est[slice.init(0, na, 1)];

                                var vh = ComplexMatrix.Create(a) * comp_by_jwm.GetMatrix(apos.Select(q => (int)q).ToArray());
                                var Fv = F * initVector;
                                EFr = Fv.realATxA(true);
                                var gv = g * initVector * -1;
                                vh *= gv;
                                FTw = Fv.realAconjxBdT(vh);
                                est[slice.init(na, nb, 1)] = EFr.CholeskyDecomposition.Solve(FTw).GetColumnVector(0);
                            }
                            var systemStableUntilNow = false;
                            var estimatesWithinLimits = false;
                            // The estimate must lie inside the box on every entry to be eligible
                            // as the best result.
                            if (bool.Parse(Matlab.all(est <= d_ab & est >= d_ab_lo).ToString()))
                            {
                                estimatesWithinLimits = true;
                            }

                            // Stability test: the largest root magnitude of the full monic a must
                            // be below max_abs_pole.
                            if (Matlab.max(Matlab.abs(Matlab.roots(new Vector(na + 1){[0] = 1,[idx_a_1]=est[slice.init(0, na,1)] }))) < max_abs_pole) {
                                systemStableUntilNow = true;
                            }

                            a[slice.init(1, na, 1)] = est[slice.init(0, na, 1)];
                            // Evaluates A and B over all frequencies to form the model B/A.
                            var EstH = ComplexMatrix.Create(a) * comp_by_jwm.GetMatrix(apos.Select(q => (int)q).ToArray());
                            var EstH_row = EstH.GetRowVector(0);
                            var est_cost = ComplexMatrix.Create(est[slice.init(na, nb, 1)]) * comp_by_jwm.GetMatrix(idx_b.Select(q=>(int)q).ToArray());
                            var est_cost_row = est_cost.GetRowVector(0);
                            est_cost_row /= EstH_row;
                            // Cost is the mean squared magnitude of the wf-weighted output error
                            // (B/A − g), not the equation error being solved.
                            var newCost = Matlab.mean(Matlab.pow(Matlab.abs((est_cost_row - g) * wf),2));
                            // The best estimate is replaced only by one that has a lower cost,
                            // stays in bounds and is stable.
                            if (newCost < cost && estimatesWithinLimits && systemStableUntilNow)
                            {
                                cost = newCost;
                                est_min = est;
                            }
                            // The weights move halfway toward wf/|A| of the current estimate. With
                            // weight 1, wf = 1 and |A| = 0.5, the next weight is 0.5·1 + 0.5·2 =
                            // 1.5.
                            initVector = maarate * initVector + (1 - maarate) * (wf / Matlab.abs(EstH_row));
                        }
                        // If no iteration produced a bounded, stable estimate, the fit fails.
                        if (est_min == null)
                        {
                            log.Write("Error", Properties.Resources.NoGoodSolutionFound.ToString(CultureInfo.InvariantCulture));
                            throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, Properties.Resources.NoGoodSolutionFound);
                        };
                        
                        aCoeff = new Vector(1 + na);
                        aCoeff[0] = 1;
                        if (na > 0)
                        {
                            aCoeff[idx_a_1] = est_min[slice.init(0, na, 1)];
                        }
                        bCoeff = new Vector(nb + nk);
                        bCoeff[slice.init(nk, nb, 1)]= est_min[slice.init(na, nb, 1)];
                    }
                    break;
                case FreqStyle.IGN: //Gauss-Newton: advanced iterative nonlinear least squares
                    {
                        Vector est;
                        if (!Matlab.isempty(init_vector))
                        {
                            // init_vector is used directly here and must already have the [a free;
                            // b] layout.
                            est = init_vector;
                        }
                        else
                        {
                            // Without a guess, the LSQP fit from a fresh instance is used. That
                            // instance has its own default limits, not this instance's, and shutup
                            // skips its final checks.
                            invfreqz tempInvfreqz = new invfreqz();
                            tempInvfreqz.idx_a = idx_a;
                            tempInvfreqz.shutup = true;
                            tempInvfreqz.my_invfreqz(g, w, nb, na, nk,wf,FreqStyle.LSQP);
                            est = Matlab.valcat(tempInvfreqz.aCoeff[idx_a_1], tempInvfreqz.bCoeff[idx_b]);
                        }

                        // Rows 0..na of the exponential matrix evaluate the full monic
                        // denominator.
                        var apos = slice.init(0, idx_a_1.size + 1, 1);
                        var comp_by_jwm_idx_b = comp_by_jwm.GetMatrix(idx_b.Select(q => (int) q).ToArray());
                        var negF = comp_by_jwm_idx_b*-1;
                        var init = new Vector(na + 1);
                        init[0] = 1;
                        // Tighter goals than IWLSQP: poles are moved to 0.98·max_abs_pole and
                        // coefficients are clamped to 0.998·max_absval_a.
                        StabilizePoles(est[slice.init(0, na,1)], idx_a, max_abs_pole, max_absval_a, 0.980000, 0.998000, out Vector a_temp, out bool stabWasNeeded, out bool stabFailed);
                        // When the starting denominator was changed, the numerator is refitted
                        // against it with the same Cholesky least-squares fit used inside the line
                        // search.
                        if (stabWasNeeded && !stabFailed)
                        {
                            est[slice.init(0, na,1)] = a_temp[idx_a_1];
                            init[slice.init(1, na,1)] = est[slice.init(0, na,1)];
                            var sample_est = ComplexMatrix.Create(init) * comp_by_jwm.GetMatrix(apos.Select(q => (int)q).ToArray());
                            var Fnew = Matlab.transpose(negF,false) * wf;
                            var Fr = Fnew.realATxA(true);
                            sample_est *= -1;
                            sample_est *= g;
                            sample_est *= wf;
                            var Fw = Fnew.realAconjxBdT(sample_est);
                            est[slice.init(na, nb, 1)] = Fr.CholeskyDecomposition.Solve(Fw).GetColumnVector(0);
                        }
                        bool estimatesWithinLimits = false;
                        var systemStableUntilNow = false;
                        // Despite its name, this holds the full monic denominator of the starting
                        // estimate.
                        var _bcoeff = new Vector(na + 1);
                        _bcoeff[0] = 1;
                        if (na > 0)
                        {
                            _bcoeff[idx_a_1] = est[slice.init(0, na,1)];
                        }
                        var bStart = new Vector(nb + nk);
                        bStart[slice.init(nk, nb, 1)] = est[slice.init(na, nb, 1)];
                        if (bool.Parse(Matlab.all(est <= d_ab & est >= d_ab_lo).ToString()))
                        {
                            estimatesWithinLimits = true;
                        }

                        if (Matlab.max(Matlab.abs(Matlab.roots(_bcoeff))) < max_abs_pole){
                            systemStableUntilNow = true;
                        }

                        // Gauss-Newton is started only from an estimate that is both bounded and
                        // stable.
                        if (!(estimatesWithinLimits && systemStableUntilNow))
                        {
                            log.Write("Error", Properties.Resources.NoGoodStartingPoint.ToString(CultureInfo.InvariantCulture)); //"The combination of max_absval_a, max_absval_b, max_iter and max_abs_pole are too restrictive to find a good starting point." 
                            throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, Properties.Resources.NoGoodStartingPoint);
                        };

                        var initvec = Matlab.valcat(_bcoeff[idx_a_1],bStart[idx_b]);
                        var cost = Double.MaxValue;
                        Vector est_min=null;
                        var costFails = 0;

                        for (var iter = 0; iter < max_iter; iter++)
                        {
                            // Model at the current parameters: E is A at every frequency, and F
                            // becomes B/A.
                            var E = (ComplexMatrix.Create(Matlab.valcat(1,initvec[slice.init(0,na,1)]))* comp_by_jwm.GetMatrix(apos.Select(q=>(int)q).ToArray())).GetRowVector(0);
                            var F = (ComplexMatrix.Create(initvec[slice.init(na, nb, 1)])* comp_by_jwm.GetMatrix(idx_b.Select(q=>(int)q).ToArray())).GetRowVector(0);
                            F = F / E;

                            // Jacobian of B/A. Each a coefficient contributes −z^k·(B/A)/A, and
                            // each b coefficient contributes z^k/A. Both are weighted by wf before
                            // the normal equations are built.
                            var der = Matlab.transpose(comp_by_jwm.GetMatrix(idx_a_1.Select(q => (int)q).ToArray()),false) * (-F / E);
                            var derivrow = Matlab.transpose(comp_by_jwm.GetMatrix(idx_b.Select(q=> (int)q).ToArray()),false);
                            derivrow = derivrow.ArrayDivide(E);
                            var Der = Matlab.horzcat(der, derivrow);
                            Der = Der*wf;
                            var en = wf*(F - g);
                            var DEr = Der.realATxA(proj);
                            var DEw = Der.realAconjxBdT(Matlab.reshape(en, 1,en.Length) );
                            // The Gauss-Newton step comes from a Cholesky solve of the real normal
                            // equations against the weighted residual.
                            var th = DEr.CholeskyDecomposition.Solve(DEw).GetColumnVector(0);
                            // The cost belongs to the current parameters, before any step, so
                            // est_min always records a point whose cost was measured.
                            var newCost = Matlab.mean(Matlab.pow(Matlab.abs(en),2));
                            if (newCost < cost)
                            {
                                cost = newCost;
                                est_min = initvec;
                                costFails = 0;
                            }
                            else
                            {
                                costFails += 1;
                            }

                            // The loop stops when the step is small or after max_fail consecutive
                            // iterations without improvement.
                            if (th.Norm() < tol || costFails >= max_fail) break;

                            var gam = 1.0;
                            Vector initvecmin = null;
                            var costmin = Double.MaxValue;

                            // Backtracking line search of up to 20 candidates. gam is used and
                            // then halved, so the steps are 1, 0.5, 0.25 and so on.
                            for (var us = 0; us < 20; us++)
                            {
                                var initck = initvec - gam*th;
                                gam = gam/2;
                                if (proj)
                                {
                                    StabilizePoles(initck[slice.init(0, na,1)], idx_a, max_abs_pole, max_absval_a, 0.98, 0.998, out a_temp, out stabWasNeeded, out stabFailed); //Stabilize poles
                                    // Candidates whose pole correction failed are dropped.
                                    if (stabFailed) continue;

                                    if (stabWasNeeded)
                                    {
                                        // A stabilized candidate gets its numerator refitted to
                                        // the adjusted denominator before it is evaluated.
                                        initck[slice.init(0, na,1)] = a_temp[idx_a_1];
                                        init[slice.init(1, na,1)] = initck[slice.init(0, na,1)];
                                        var sample_est = ComplexMatrix.Create(init)* comp_by_jwm.GetMatrix(apos.Select(q => (int)q).ToArray());
                                        var Fnew = Matlab.transpose(negF,false)*wf;
                                        var Fr = Fnew.realATxA(true);
                                        sample_est *= -1;
                                        sample_est *= g;
                                        sample_est *= wf;
                                        var Fw = Fnew.realAconjxBdT(sample_est);
                                        initck[slice.init(na, nb, 1)] = Fr.CholeskyDecomposition.Solve(Fw).GetColumnVector(0); // Adjust the numerator
                                    }
                                }
                                // Candidates outside the coefficient box are dropped.
                                if (bool.Parse (Matlab.any(initck > d_ab | initck < d_ab_lo).ToString()))
                                {
                                    continue;
                                }

                                var zinit = new Vector(na + 1);
                                zinit[0] = 1;
                                zinit[idx_a_1] = initck[slice.init(0, na, 1)];
                                // Candidates with a root at or beyond max_abs_pole are dropped.
                                if (Matlab.max(Matlab.abs(Matlab.roots(zinit))) >= max_abs_pole) continue;

                                E = (ComplexMatrix.Create(Matlab.valcat(new Vector(1){[0]=1}, initck[slice.init(0, na, 1)])) * comp_by_jwm.GetMatrix(apos.Select(q => (int)q).ToArray())).GetRowVector(0);
                                F = (ComplexMatrix.Create(initck[slice.init(na, nb,1)]) * comp_by_jwm.GetMatrix(idx_b.Select(q => (int)q).ToArray())).GetRowVector(0);
                                F = F / E;
                                var newCosts = Matlab.mean(Matlab.pow(Matlab.abs(wf*(F - g)),2));
                                if (newCosts < costmin)
                                {
                                    initvecmin = initck;
                                    costmin = newCosts;
                                    // The best candidate seen so far is kept, and the search stops
                                    // at the first one that beats the current cost.
                                    if (newCosts < cost) break;
                                }
                                //                    % if a sufficiently long sequence of decreasing gamma
                                //                    % doesn't give a decrease in cost early exit to search for different direction.
                                if (us == 9)
                                {
                                    // After ten candidates without success, the direction switches
                                    // to DEw scaled by length(DEr)/Norm2(DEr), and the step is
                                    // reset to 1.
                                    th = DEw.GetColumnVector(0);
                                    th = th*Matlab.length(DEr)/DEr.Norm2();
                                    gam = 1;
                                }
                            }
                            // If no candidate passed, initvec is unchanged. The next iteration
                            // then measures the same cost, counts a failure and, after max_fail
                            // such iterations, stops.
                            if (!Matlab.isempty(initvecmin))
                            {
                                initvec = initvecmin;
                            }
                        }
                        aCoeff = new Vector(1 + na);
                        aCoeff[0] = 1;
                        if (na > 0)
                        {
                            // The result is taken from the lowest-cost point, not necessarily the
                            // last one visited.
                            aCoeff[idx_a_1]=est_min[slice.init(0, na,1)];
                        }
                        bCoeff = new Vector(nb + nk);
                        bCoeff[slice.init(nk, nb, 1)] = est_min[slice.init(na, nb,1)];
                    }
                    break;
            }




            // Final checks, skipped when shutup is set, as it is for the LSQP start inside IGN.
            if (!shutup) {
                if ((aCoeff.Length <=0) | (bCoeff.Length <= 0)) 
                { 
                    throw new ArgumentException("a and b is not initilized");
                }
                // The coefficients are rechecked against the same box used during fitting.
                var ab = Matlab.valcat(aCoeff[idx_a_1],bCoeff[idx_b]);
                if (bool.Parse(Matlab.any(ab>d_ab|ab<d_ab_lo).ToString()))
                {
                    log.Write("Error", Properties.Resources.AnUnconstrainedSolutionLargeCoeff.ToString(CultureInfo.InvariantCulture));
                    throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, Properties.Resources.AnUnconstrainedSolutionLargeCoeff);
                };

                // Here a pole exactly at max_abs_pole is accepted, unlike the strict test inside
                // the iterations.
                var rootsasarray = Matlab.abs(Matlab.roots(aCoeff));
                if (rootsasarray.Max()>max_abs_pole)
                {
                    log.Write("Error", Properties.Resources.AnUnconstrainedSolutionLargePoles.ToString(CultureInfo.InvariantCulture));
                    throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, Properties.Resources.AnUnconstrainedSolutionLargePoles);
                };
            }
        }

        /// <summary>
        /// Pushes roots of magnitude above poleStabMax radially to poleGoal·poleStabMax and sets
        /// each coefficient above absValMax to valGoal·absValMax, keeping its sign. These two steps
        /// alternate because each can undo the other. The adjusted polynomial is returned in a,
        /// stabWasNeeded reports that any change was made, and stabFailed reports that the loop
        /// limit was hit.
        /// </summary>
        public void StabilizePoles(Vector va, slice ia, double poleStabMax, double absValMax,
                                            double poleGoal, double valGoal, out Vector a, out bool stabWasNeeded, out bool stabFailed)
        {
            const int maxLoops = 10;

            int na = 0;

            if (ia.size > 0)
            {
                na = ia.size;
                // With a non-empty ia, va holds only the free coefficients, and a monic polynomial
                // of length na + 1 is rebuilt from them.
                a = new Vector(na + 1);
                a[0] = 1;
                a[slice.init(1, na,1)] = va[slice.init(0, na, 1)];
            }
            else
            {
                // With an empty ia, va is taken as the full polynomial, and na stays 0.
                a = va;
            }

            stabWasNeeded = false;
            stabFailed = false;
            var p = Matlab.roots(a);
            var badPole = Matlab.find(Matlab.abs(p) > poleStabMax);
            // The leading coefficient is never checked or clamped.
            var ppv = Matlab.abs(a[slice.init(1,a.Length-1,1)]) > absValMax;
            var badPolynomial = Matlab.find(ppv);
            for (var i = 0; i < badPolynomial.Length; i++)
            {
                // The indices from find are relative to a[1..], so they are shifted by one to
                // index a itself.
                badPolynomial[i]++;
            }
            var loopLimit = maxLoops;
            while (badPolynomial.Length!=0 || badPole.Length!=0)
            {
                stabWasNeeded = true;
                if (badPole.Length!=0)
                {
                    // Each bad root keeps its direction and has its magnitude set to
                    // poleGoal·poleStabMax. With poleStabMax 0.97 and poleGoal 0.99, a root of
                    // magnitude 1.2 moves to 0.9603.
                    p[badPole] *= poleGoal * poleStabMax / Matlab.abs(p[badPole]);
                    // The polynomial is rebuilt from the moved roots, and only the real part is
                    // kept.
                    a = Matlab.poly(p).Real();
                    if (ia.size != 0)
                    {
                        // The rebuilt polynomial is forced back to a leading 1 with na following
                        // coefficients.
                        va = a[slice.init(1, na, 1)];
                        a=new Vector(na+1);
                        a[0] = 1;
                        a[slice.init(1, na, 1)] = va[slice.init(0, na, 1)];
                    }
                    p = Matlab.roots(a);
                    badPole = Matlab.find(Matlab.abs(p) > poleStabMax);
                    if (badPole.Length != 0)
                    {
                        // If a bad pole remains after the rebuild, a warning reporting the largest
                        // root magnitude is written, and the loop continues.
                        log.Write("Warning", string.Format(CultureInfo.InvariantCulture, Properties.Resources.SomethingMayHaveReintroducedInstability, Matlab.max(Matlab.abs(p)).ToString(CultureInfo.InvariantCulture)));
                    }
                    ppv = Matlab.abs(a[slice.init(1, a.Length - 1, 1)]) > absValMax;
                    badPolynomial = Matlab.find(ppv);
                    for (int i = 0; i < badPolynomial.Length; i++)
                    {
                        badPolynomial[i]++;
                    }
                }
                if (badPolynomial.Length!=0)
                {
                    // Clamping keeps the sign. With absValMax 1.98 and valGoal 0.999, a
                    // coefficient of −2.5 becomes −1.97802.
                    a[badPolynomial] = valGoal*absValMax*Matlab.sign(a[badPolynomial]);
                    p = Matlab.roots(a);
                    badPole = Matlab.find(Matlab.abs(p) > poleStabMax);
                    ppv = Matlab.abs(a[slice.init(1, a.Length - 1, 1)]) > absValMax;
                    badPolynomial = Matlab.find(ppv);
                    for (int i = 0; i < badPolynomial.Length; i++)
                    {
                        badPolynomial[i]++;
                    }
                }
                // The count is checked after each pass's corrections. The 11th pass therefore sets
                // stabFailed even if it cleared every violation, and a keeps its last adjusted
                // values.
                if (loopLimit < 1)
                {
                    stabFailed = true;
                    return;
                }
                loopLimit--;
            }
        }

    }
}
