/*
 * Fits a rational frequency response B/A to the complex samples g taken at frequencies w in [0,π],
 * weighted by wf, and leaves the result in aCoeff and bCoeff. The numerator is delayed by nk
 * samples and the denominator starts with 1. my_invfreqz checks its inputs, builds a table of
 * delay terms per frequency and box limits for the unknowns (na denominator values, then nb
 * numerator values). It then runs one of three fits chosen by fstyle: a single bounded quadratic
 * solve, a reweighted sequence of such solves, or a damped Gauss-Newton search started from
 * init_vector or from a nested LSQP fit. The iterative fits share StabilizePoles, which pulls the
 * denominator's roots and coefficients back inside their limits; the numerator is then refitted by
 * weighted least squares for that fixed denominator. Unless shutup is set, the final coefficients
 * are checked against the same limits and the pole radius, and a DfsModellerException is thrown if
 * they fail.
 */
using System;
using System.Globalization;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Dooku3.Properties;

namespace CyveZo.Algorithm.Dooku3
{
    public class Invfreqz
    {
        /// <summary>
        /// Shared writer that receives the warnings and errors logged below, each error before its
        /// matching exception is thrown.
        /// </summary>
        private readonly DfsModellerScriptWriter _log = DfsModellerScriptWriter.GetInstance;
        /// <summary>
        /// Bound on each free denominator coefficient; it sets the box limits of the solves, the
        /// clip threshold passed to StabilizePoles and the final check.
        /// </summary>
        public double max_absval_a = 1.98;
        /// <summary>
        /// Bound on each numerator coefficient; at double.MaxValue the numerator is in effect
        /// unbounded.
        /// </summary>
        public double max_absval_b = double.MaxValue;
        /// <summary>
        /// Iteration limit for both the IWLSQP reweighting loop and the IGN search loop.
        /// </summary>
        public int max_iter = 20;
        /// <summary>
        /// Read only by IGN: that many consecutive passes without a new lowest error end the
        /// search.
        /// </summary>
        public int max_fail = 5;
        /// <summary>
        /// Each accepted denominator must have every root strictly inside this radius;
        /// StabilizePoles also uses it as the threshold for pulling roots in.
        /// </summary>
        public double max_abs_pole = .97;
        /// <summary>
        /// IGN stops once the norm of its Newton step falls below this.
        /// </summary>
        public double tol = .005;

        /// <summary>
        /// Results: aCoeff holds 1 followed by the free denominator values at positions idx_a+1;
        /// bCoeff holds nk leading slots and then the numerator.
        /// </summary>
        public Vector aCoeff;
        public Vector bCoeff;
        /// <summary>
        /// Optional start values in solver order, na denominator values then numerator values;
        /// IWLSQP reads only the denominator part to set its first weights, IGN uses the whole
        /// vector as its start point.
        /// </summary>
        public Vector init_vector;
        /// <summary>
        /// When true, my_invfreqz returns right after fitting and skips the final length, bound and
        /// pole checks.
        /// </summary>
        public bool shutup;

        /// <summary>
        /// Delays of the denominator that may be fitted. Its size must equal na, because the
        /// denominator is built as na+1 values times rows 0..idx_a.size of zPowers.
        /// </summary>
        public slice idx_a { get; set; }

        /// <summary>
        /// g, w and wf must have equal lengths and w must lie in [0,π], otherwise an
        /// ArgumentException is thrown before any fitting; the numerator gets nb+1 coefficients
        /// starting at delay nk.
        /// </summary>
        public void my_invfreqz(ComplexVector g, Vector w, int nb, int na, int nk, Vector wf, FreqStyle fstyle)
        {
            // IWLSQP blends old and new weights half and half in each iteration.
            double weightDamping = .5;
            // Style of the nested fit that seeds IGN when no init_vector is given.
            FreqStyle initStyle = FreqStyle.LSQP;



            // A default slice has stride 0; it is replaced by the consecutive delays 0..na-1, so
            // the free denominator positions become 1..na.
            if (idx_a.stride == 0)
            {
                idx_a = slice.init(0, na, 1);
            }
            bool stabilizeSteps = true;

            // idx_b is built before nb is incremented, so it covers nb+1 delays starting at nk.
            // Example: nb=2, nk=1 give delays 1..3; with na=2, maxOrder is 4 and zPowers has rows
            // 0..4.
            slice idx_b = slice.init(nk, nb + 1, 1);

            // From here on nb counts numerator coefficients, so solver vectors have na+nb entries.
            nb++;

            if (g.Length != w.Length)
            {
                throw new ArgumentException("The lengths of H and W must coincide");
            }

            if (wf.Length != w.Length)
            {
                throw new ArgumentException("The lengths of Wt and W must coincide");
            }

            if (Matlab.any(w > Math.PI | w < 0))
            {
                throw new ArgumentException("W has values outside the interval [0,pi]");
            }


            // The highest delay that zPowers must cover, taken from the numerator index range and
            // the denominator order.
            int maxOrder = Math.Max(idx_b.Max(), na) + 1;
            // Positions of the free denominator values in a full polynomial whose entry 0 is the
            // fixed 1.
            slice idx_aShifted = slice.init(idx_a.start + 1, idx_a.size, idx_a.stride);

            // Row k holds delay term k for each frequency, one column per entry of w; multiplying
            // a coefficient row vector by a block of rows gives a polynomial's response at every
            // frequency.
            ComplexMatrix zPowers = Matlab.exp(Matlab.transpose(Matlab.real2imag(Matlab.linspace(0,
                maxOrder, maxOrder + 1))) * Matlab.reshape(w, 1, w.Length));
            
            // Limits in solver order: na entries of max_absval_a, then nb entries of max_absval_b;
            // the lower limits are their negatives.
            Vector upperBound = Matlab.valcat(new Vector(na, max_absval_a), new Vector(nb, max_absval_b));
            Vector lowerBound = -upperBound;

            switch (fstyle)
            {

                // A single bounded least-squares solve of the equation error. It is linear in all
                // unknowns because the denominator multiplies g instead of dividing the model.
                case FreqStyle.LSQP:
                    {
                        ComplexMatrix aColumns = null;
                        if (na > 0)
                        {
                            aColumns = new ComplexMatrix(zPowers.ColumnCount, idx_a.size);
                            for (int col = 0; col < idx_a.size; col++)
                            {
                                // Column col is delay idx_a[col]+1, which matches that
                                // coefficient's slot in aCoeff.
                                aColumns.SetColumnVector(zPowers.GetRowVector(1 + idx_a[col]), col);
                            }

                            aColumns.MultiplyInplace(g);
                        }

                        ComplexMatrix bColumns = new ComplexMatrix(zPowers.ColumnCount, nb);
                        for (int col = 0; col < nb; col++)
                        {
                            bColumns.SetColumnVector(zPowers.GetRowVector(nk + col), col);
                        }

                        // Negated so that system·x ≈ -g states g·A = B, with the term from A's
                        // leading 1 moved to the right-hand side.
                        bColumns *= -1.0;
                        
                        ComplexMatrix system = Matlab.horzcat(aColumns, bColumns);
                        // Rows are scaled by wf before the normal equations are formed, so each
                        // frequency's residual counts in proportion to its weight.
                        system.MultiplyInplace(wf);

                        // The real normal-equation matrix and right-hand side are formed from the
                        // complex weighted system and target, so the quadratic solver works on
                        // real coefficients.
                        Matrix hessian = system.realATxA(true);
                        ComplexVector target = g * -1.0 * wf;
                        Matrix gradient = system.realAconjxBdT(target);
                        gradient *= -1.0;
                        var solver = new Qld();
                        // Only the box limits constrain this solve; pole radius is not enforced
                        // here, so an LSQP result can still fail the final pole check.
                        solver.Solve(hessian, gradient.GetColumnVector(0), null, null, 0, lowerBound, upperBound);
                        // The leading denominator coefficient is fixed at 1; slots outside
                        // idx_aShifted keep their initial values.
                        aCoeff = new Vector(1 + na);
                        aCoeff[0] = 1;
                        if (na > 0)
                        {
                            aCoeff[idx_aShifted] = solver.X[slice.init(0, na, 1)];
                        }

                        // Example: nk=1 and nb=3 (after the increment) give four entries; entry 0
                        // stays as created and entries 1..3 take solution[na..na+2].
                        bCoeff = new Vector(nb + nk);
                        bCoeff[slice.init(nk, nb, 1)] = solver.X[slice.init(na, nb, 1)];
                    }
                    break;
                // Repeats the LSQP solve with weights wf/|A| taken from the previous denominator,
                // so the equation error moves toward the output error. It keeps the best iterate
                // that passes both the bounds and the pole radius.
                case FreqStyle.IWLSQP:
                    {
                        ComplexMatrix aColumns = null;
                        if (na > 0)
                        {
                            aColumns = new ComplexMatrix(zPowers.ColumnCount, idx_a.size);
                            for (int col = 0; col < idx_a.size; col++)
                            {
                                aColumns.SetColumnVector(zPowers.GetRowVector(1 + idx_a[col]), col);
                            }

                            aColumns.MultiplyInplace(g);
                        }


                        ComplexMatrix bColumns = new ComplexMatrix(zPowers.ColumnCount, nb);
                        for (int col = 0; col < nb; col++)
                        {
                            bColumns.SetColumnVector(zPowers.GetRowVector(nk + col), col);
                        }

                        bColumns.MultiplyInplace(-1.0);

                        ComplexMatrix system = Matlab.horzcat(aColumns, bColumns);
                        Vector weights = new Vector(wf);

                        slice aRange = slice.init(0, idx_a.size + 1, 1);

                        // If init_vector supplies a starting denominator, the first weights are
                        // already divided by its response; otherwise the first pass is plain LSQP.
                        if (!Matlab.isempty(init_vector))
                        {
                            ComplexVector initDenominator =
                                (ComplexMatrix.Create(new Vector(na + 1)
                                {
                                    [0] = 1.0,
                                    [slice.init(1, na , 1)] = init_vector[slice.init(0,na,1)]
                                }) * zPowers.GetMatrix(aRange)).GetRowVector(0);
                            weights /= Matlab.abs(initDenominator);
                        }
                        else
                        {
                            weights = wf;
                        }

                        Vector denominator = new Vector(na + 1);
                        denominator[0] = 1.0;
                        double bestError = double.MaxValue;
                        Vector bestSolution = null;

                        Qld solver = new Qld();

                        for (int iter = 0; iter < max_iter; iter++)
                        {
                            ComplexMatrix weightedSystem = system * weights;
                            Matrix hessian = weightedSystem.realATxA(true);
                            ComplexVector target = g * -1.0 * weights;
                            Matrix gradient = weightedSystem.realAconjxBdT(target);
                            gradient *= -1.0;
                            solver.Solve(hessian, gradient.GetColumnVector(0), null, null, 0, lowerBound, upperBound);

                            // If the solve yields no solution, a small ridge is added to the
                            // Hessian's diagonal and the solve is retried once.
                            if (Matlab.isempty(solver.X))
                            {
                                _log.Write("Warning",
                                    Resources.QuadProgFailed);
                                // Example: a largest diagonal entry of 200 adds 0.002 to every
                                // diagonal entry.
                                double regularization = 1e-5 * Matlab.max(Matlab.diag(hessian));

                                Matrix identity = Matlab.eye(hessian.RowCount);
                                identity *= regularization;
                                hessian += identity;
                                solver.Solve(hessian, gradient.GetColumnVector(0), null, null, 0, lowerBound, upperBound);
                            }

                            Vector solution = solver.X;

                            // StabilizePoles multiplies poleGoal by poleStabMax, so moved roots
                            // land at radius .99·0.97·0.97 ≈ 0.931 with the defaults, and clipped
                            // coefficients become ±1.978.
                            StabilizePoles(solution[slice.init(0, na, 1)], idx_a, max_abs_pole,
                                max_absval_a, .99 * max_abs_pole, .999 * max_absval_a, out Vector stabilized, out bool stabWasNeeded,
                                out bool stabFailed);
                            // Once the denominator has changed, the old numerator no longer
                            // matches it. The numerator is refitted so that B ≈ g·A under the
                            // current weights, solved through a Cholesky factor of the normal
                            // matrix.
                            if (stabWasNeeded && !stabFailed)
                            {
                                solution[slice.init(0, na, 1)] = stabilized[idx_aShifted];
                                denominator[slice.init(1, na, 1)] = solution[slice.init(0, na, 1)];

                                ComplexMatrix denominatorTarget = ComplexMatrix.Create(denominator) * zPowers.GetMatrix(aRange);
                                ComplexMatrix weightedB = bColumns * weights;
                                hessian = weightedB.realATxA(true);
                                ComplexVector scaledTarget = g * weights * -1.0;
                                denominatorTarget *= scaledTarget;
                                gradient = weightedB.realAconjxBdT(denominatorTarget);
                                CholeskyDecomposition cholesky = hessian.CholeskyDecomposition;
                                solution[slice.init(na, nb, 1)] = cholesky.Solve(gradient).GetColumnVector(0);
                            }

                            bool withinBounds = false;
                            bool polesOk = false;
                            // Tests against ±upperBound, which is the same box as lowerBound.
                            if (Matlab.all(solution <= upperBound & solution >= -upperBound))
                            {
                                withinBounds = true;
                            }

                            // Roots of 1 followed by the a-part; every root must lie strictly
                            // inside max_abs_pole.
                            if (Matlab.max(
                                    Matlab.abs(Matlab.roots(
                                        new Vector(na + 1) { [0] = 1.0, [idx_aShifted] = solution[slice.init(0, na, 1)] }))) <
                                max_abs_pole)
                            {
                                polesOk = true;
                            }

                            denominator[slice.init(1, na, 1)] = solution[slice.init(0, na, 1)];
                            ComplexVector denominatorResponse = (ComplexMatrix.Create(denominator) * zPowers.GetMatrix(aRange)).GetRowVector(0);
                            // Output error: the mean over frequencies of (|B/A - g|·wf)². Unlike
                            // the equation error that was solved, it divides by the current
                            // denominator.
                            double error = Matlab.mean(Matlab.pow(Matlab.abs((ComplexMatrix.Create(solution[slice.init(na, nb, 1)]) *
                                                                           zPowers.GetMatrix(idx_b)).GetRowVector(0) / denominatorResponse - g) * wf,
                                2));

                            // Only iterates inside the box and with roots inside the radius are
                            // kept; an unacceptable iterate still feeds the next weights.
                            if (error < bestError & withinBounds & polesOk)
                            {
                                bestError = error;
                                bestSolution = solution;
                            }

                            // Example: a weight of 1 at a frequency where wf is 1 and |A| is 2
                            // becomes 0.5·1 + 0.5·0.5 = 0.75.
                            weights = weightDamping * weights + (1 - weightDamping) * (wf / Matlab.abs(denominatorResponse));
                        }

                        // If no iteration was acceptable, the fit fails with DFSInitFailed instead
                        // of returning an unchecked result.
                        if (Matlab.isempty(bestSolution))
                        {
                            _log.Write("Error", Resources.NoGoodSolutionFound.ToString(CultureInfo.InvariantCulture));
                            throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, Resources.NoGoodSolutionFound);
                        }

                        aCoeff = new Vector(1 + na);
                        aCoeff[0] = 1;
                        if (na > 0)
                        {
                            aCoeff[idx_aShifted] = bestSolution[slice.init(0, na, 1)];
                        }

                        bCoeff = new Vector(nb + nk);
                        bCoeff[slice.init(nk, nb, 1)] = bestSolution[slice.init(na, nb, 1)];
                    }
                    break;
                // Gauss-Newton on the output error B/A - g, with step halving, and stabilization
                // and numerator refit for each trial point.
                case FreqStyle.IGN:
                    {
                        Vector startVector;
                        slice aRange = slice.init(0, idx_aShifted.size + 1, 1);

                        if (!Matlab.isempty(init_vector))
                        {
                            startVector = init_vector;
                        }
                        else
                        {
                            // With no starting vector supplied, a least-squares fit under the same
                            // constraints supplies one. initStyle must stay LSQP and never IGN, or
                            // this call would recurse without end.
                            Invfreqz initSolver = new Invfreqz
                            {
                                idx_a = idx_a
                            };
                            // The nested instance keeps its own default limits and has shutup
                            // false, so its final checks can throw before this fit starts.
                            initSolver.my_invfreqz(g, w, nb, na, nk, wf, initStyle);
                            // Repacks the nested result into solver order: free denominator
                            // values, then the numerator slice idx_b.
                            startVector = Matlab.valcat(initSolver.aCoeff[idx_aShifted], initSolver.bCoeff[idx_b]);
                        }

                        // Negated numerator delay rows, reused by every fixed-denominator
                        // numerator refit below.
                        ComplexMatrix negB = zPowers.GetMatrix(idx_b) * -1.0;

                        Vector denominator = new Vector(na + 1);
                        denominator[0] = 1;
                        // The goals here (.98 and .998) are tighter than in IWLSQP, so an adjusted
                        // start sits further inside the limits.
                        StabilizePoles(startVector[slice.init(0, na, 1)], idx_a, max_abs_pole, max_absval_a,
                            .98 * max_abs_pole, .998 * max_absval_a, out Vector stabilized, out bool isStable, out bool stabFailed);
                        Vector aPoly;
                        // isStable reports that a change was made; the numerator is then refitted
                        // for the new denominator with weights wf, as in IWLSQP but without
                        // reweighting.
                        if (isStable && !stabFailed)
                        {
                            aPoly = stabilized;
                            startVector[slice.init(0, na, 1)] = aPoly[idx_aShifted];
                            denominator[slice.init(1, na, 1)] = startVector[slice.init(0, na, 1)];
                            ComplexMatrix denominatorTarget = ComplexMatrix.Create(denominator) * zPowers.GetMatrix(aRange);
                            ComplexMatrix weightedB = (ComplexMatrix)Matlab.transpose(negB, false) * wf;

                            Matrix hessian = weightedB.realATxA(true);

                            denominatorTarget *= -1.0;
                            denominatorTarget *= g;
                            denominatorTarget *= wf;
                            Matrix gradient = weightedB.realAconjxBdT(denominatorTarget);
                            CholeskyDecomposition cholesky = hessian.CholeskyDecomposition;
                            startVector[slice.init(na, nb, 1)] = cholesky.Solve(gradient).GetColumnVector(0);
                        }

                        // aPoly is rebuilt from startVector on both paths, so the check below sees
                        // the start that is actually used.
                        aPoly = new Vector(na + 1);
                        aPoly[0] = 1;
                        if (na > 0)
                        {
                            aPoly[idx_aShifted] = startVector[slice.init(0, na, 1)];
                        }

                        Vector bPoly = new Vector(nb + nk);
                        bPoly[slice.init(nk, nb, 1)] = startVector[slice.init(na, nb, 1)];


                        bool withinBounds = false;
                        bool polesOk = false;
                        if (Matlab.all(startVector <= upperBound & startVector >= lowerBound))
                        {
                            withinBounds = true;
                        }

                        if (Matlab.max(Matlab.abs(Matlab.roots(aPoly))) < max_abs_pole)
                        {
                            polesOk = true;
                        }

                        // A start outside the box, or with a root at or beyond max_abs_pole,
                        // aborts with DFSInitMathError before any iteration.
                        if (!(withinBounds & polesOk))
                        {
                            _log.Write("Error", Resources.NoGoodStartingPoint.ToString(CultureInfo.InvariantCulture));
                            throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, Resources.NoGoodStartingPoint);
                        }

                        Vector current = Matlab.valcat(aPoly[idx_aShifted], bPoly[idx_b]);
                        double bestError = double.MaxValue;
                        Vector bestSolution = null;
                        int failCount = 0;


                        // Each pass evaluates the Jacobian at current and records current if its
                        // error is a new low. It then searches along the step for the next
                        // current.
                        for (int iter = 0; iter < max_iter; iter++)
                        {
                            ComplexVector denominatorResponse = (ComplexMatrix.Create(Matlab.valcat(1.0,
                                current[slice.init(0, na, 1)])) * zPowers.GetMatrix(aRange)).GetRowVector(0);
                            ComplexVector response = (ComplexMatrix.Create(current[slice.init(na, nb, 1)]) * zPowers.GetMatrix(idx_b))
                                .GetRowVector(0);
                            response /= denominatorResponse;
                            // Derivative of B/A with respect to each free denominator value: its
                            // delay term times -H/A, where H is the current model response.
                            ComplexMatrix denominatorDerivative = (ComplexMatrix)Matlab.transpose(zPowers.GetMatrix(idx_aShifted), false) * (-response / denominatorResponse);
                            // Derivative with respect to each numerator value: its delay term
                            // divided by A.
                            ComplexMatrix numeratorDerivative = ((ComplexMatrix)Matlab.transpose(zPowers.GetMatrix(idx_b), false)).ArrayDivide(denominatorResponse);
                            ComplexMatrix jacobian = Matlab.horzcat(denominatorDerivative, numeratorDerivative);

                            jacobian.MultiplyInplace(wf);
                            // Residual and Jacobian carry the same wf weighting, so the normal
                            // equations minimize Σ|wf·(H - g)|².
                            ComplexVector residual = wf * (response - g);
                            Matrix hessian = jacobian.realATxA(true);
                            Matrix gradient = jacobian.realAconjxBdT(Matlab.reshape(residual, 1, residual.Length));
                            CholeskyDecomposition cholesky = hessian.CholeskyDecomposition;
                            // A Hessian that is not positive definite gets 1e-5 times its own
                            // diagonal added and is factored once more.
                            if (!cholesky.IsSPD)
                            {
                                _log.Write(string.Format("% Singular and positiv defined - Iter={0}", iter));
                                hessian += 1e-5 * Matlab.diag(Matlab.diag(hessian), 0);
                                cholesky = hessian.CholeskyDecomposition;
                            }

                            Vector step = cholesky.Solve(gradient).GetColumnVector(0);
                            // This error belongs to current, the point before the step, so
                            // bestSolution always refers to a point that was evaluated.
                            double error = Matlab.mean(Matlab.pow(Matlab.abs(residual), 2));

                            // failCount counts consecutive passes without a new low; any
                            // improvement resets it to zero.
                            if (error < bestError)
                            {
                                bestError = error;
                                bestSolution = current;
                                failCount = 0;
                            }
                            else
                            {
                                failCount++;
                            }

                            // A pass that found no admissible candidate leaves current unchanged.
                            // Its error then repeats without beating bestError, so each such pass
                            // adds a failure until max_fail ends the loop.
                            if (step.Norm() < tol || failCount >= max_fail)
                            {
                                break;
                            }

                            double stepSize = 1;

                            Vector bestCandidate = null;
                            double bestCandidateError = double.MaxValue;
                            // Up to 20 trial points along the step with sizes 1, 1/2, 1/4 and so
                            // on; the direction may switch after the tenth trial.
                            for (int halving = 0; halving < 20; halving++)
                            {
                                // stepSize is halved right after use, so the first trial takes the
                                // full step.
                                Vector candidate = current - stepSize * step;
                                stepSize /= 2.0;
                                // stabilizeSteps is set to true at the start of the method and
                                // never changed.
                                if (stabilizeSteps)
                                {
                                    StabilizePoles(candidate[slice.init(0, na, 1)], idx_a, max_abs_pole,
                                        max_absval_a, .98 * max_abs_pole, .998 * max_absval_a, out stabilized, out bool candidateStabilized,
                                        out bool candidateFailed);
                                    // A candidate that StabilizePoles could not bring within
                                    // limits is skipped, and the next, shorter step is tried.
                                    if (candidateFailed)
                                    {
                                        continue;
                                    }

                                    // A stabilized candidate gets its numerator refitted for the
                                    // new denominator, as the start point did.
                                    if (candidateStabilized)
                                    {
                                        candidate[slice.init(0, na, 1)] = stabilized[idx_aShifted];
                                        denominator[slice.init(1, na, 1)] = candidate[slice.init(0, na, 1)];
                                        ComplexMatrix weightedB = (ComplexMatrix)Matlab.transpose(negB, false) * wf;
                                        Matrix candidateHessian = weightedB.realATxA(true);

                                        ComplexMatrix candidateTarget = ComplexMatrix.Create(denominator) * zPowers.GetMatrix(aRange);
                                        candidateTarget *= -1.0;
                                        candidateTarget *= g;
                                        candidateTarget *= wf;
                                        Matrix candidateGradient = weightedB.realAconjxBdT(candidateTarget);
                                        CholeskyDecomposition candidateCholesky = candidateHessian.CholeskyDecomposition;
                                        candidate[slice.init(na, nb, 1)] = candidateCholesky.Solve(candidateGradient).GetColumnVector(0);
                                    }
                                }

                                // Candidates outside the box, or with a root at or beyond
                                // max_abs_pole, are dropped without scoring.
                                if (!Matlab.any(candidate > upperBound | candidate < lowerBound) && !(Matlab.max(Matlab.abs(Matlab.roots(new Vector(na + 1)
                                            { [0] = 1.0, [idx_aShifted] = candidate[slice.init(0, na, 1)] })))
                                        >= max_abs_pole))
                                {
                                    denominator[slice.init(1, na, 1)] = candidate[slice.init(0, na, 1)];
                                    denominatorResponse = (ComplexMatrix.Create(denominator) *
                                          zPowers.GetMatrix(aRange)).GetRowVector(0);
                                    response = (ComplexMatrix.Create(candidate[slice.init(na, nb, 1)]) *
                                          zPowers.GetMatrix(idx_b)).GetRowVector(0);
                                    response /= denominatorResponse;
                                    double candidateError = Matlab.mean(Matlab.pow(Matlab.abs(wf * (response - g)), 2));

                                    // The best-scoring candidate is kept, and the search stops at
                                    // the first candidate that beats bestError.
                                    if (candidateError < bestCandidateError)
                                    {
                                        bestCandidate = candidate;
                                        bestCandidateError = candidateError;
                                        if (candidateError < bestError)
                                        {
                                            break;
                                        }
                                    }

                                    // Only when the tenth trial is admissible do the remaining
                                    // trials switch to the gradient direction, scaled by
                                    // Matlab.length(hessian) over the Hessian's 2-norm, again
                                    // starting at step size 1.
                                    if (halving == 9)
                                    {
                                        step = gradient.GetColumnVector(0);
                                        step *= Matlab.length(hessian) / hessian.Norm2();
                                        stepSize = 1;
                                    }
                                }
                            }

                            // current moves to the best admissible candidate even if that
                            // candidate is worse than bestError; bestSolution keeps the best point
                            // seen.
                            if (!Matlab.isempty(bestCandidate))
                            {
                                current = bestCandidate;
                            }
                        }

                        // The result is the best evaluated point, which need not be the last value
                        // of current.
                        aCoeff = new Vector(1 + na);
                        aCoeff[0] = 1;
                        if (na > 0)
                        {
                            aCoeff[idx_aShifted] = bestSolution[slice.init(0, na, 1)];
                        }

                        bCoeff = new Vector(nb + nk);
                        bCoeff[slice.init(nk, nb, 1)] = bestSolution[slice.init(na, nb, 1)];
                    }
                    break;

            }

            // shutup skips every check below, including the pole check that an LSQP result has not
            // yet passed.
            if (shutup)
            {
                return;
            }

            if (aCoeff.Length <= 0 || bCoeff.Length <= 0)
            {
                throw new ArgumentException("a and b is not initilized");
            }
            // Repacked in solver order so that it lines up with upperBound and lowerBound.
            Vector checkOrder = Matlab.valcat(aCoeff[idx_aShifted], bCoeff[idx_b]);

            if (Matlab.any(checkOrder > upperBound | checkOrder < lowerBound))
            {
                _log.Write("Error",Resources.AnUnconstrainedSolutionLargeCoeff.ToString(CultureInfo.InvariantCulture));
                throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError,Resources.AnUnconstrainedSolutionLargeCoeff);
            }

            // Returns when the largest root magnitude of the full denominator is at most
            // max_abs_pole; equality is accepted here, while the tests inside the fits are strict.
            if (!(Matlab.abs(Matlab.roots(aCoeff)).Max() > max_abs_pole))
            {
                return;
            }
            _log.Write("Error", Resources.AnUnconstrainedSolutionLargePoles.ToString(CultureInfo.InvariantCulture));
            throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, Resources.AnUnconstrainedSolutionLargePoles);
        }

        /// <summary>
        /// Pulls poles outside poleStabMax radially in to poleGoal·poleStabMax and clips
        /// coefficients beyond absValMax to valGoal, keeping their sign. It alternates
        /// the two because each correction can undo the other. stabWasNeeded reports any change;
        /// stabFailed is set after the tries run out, and a is then left partly adjusted.
        /// </summary>
        public void StabilizePoles(Vector va, slice ia, double poleStabMax, double absValMax, double poleGoal, double valGoal, out Vector a, out bool stabWasNeeded, out bool stabFailed)
        {
            // order is the number of free values; when ia.size is 0, va is taken as the full
            // polynomial including its leading entry.
            int order = 0;
            if (ia.size > 0)
            {
                order = ia.size;
                a = new Vector(order + 1);
                a[0] = 1;
                a[slice.init(1, order, 1)] = va[slice.init(0, order, 1)];
            }
            else
            {
                a = va;
            }
            stabWasNeeded = false;
            stabFailed = false;
            ComplexVector poles = Matlab.roots(a);

            int[] largePoles = Matlab.find(Matlab.abs(poles) > poleStabMax);
            // Indices are found over a[1..] and then shifted by one, so they index a itself and
            // the leading entry is never clipped. Example: a = [1, 2.1, 0.5] with absValMax 1.98
            // finds index 0, which is stored as 1.
            int[] largeCoeffs = Matlab.find((Matlab.abs(a[slice.init(1, a.Length -1, 1)])) > absValMax);
            for (int i = 0; i < largeCoeffs.Length; i++)
            {
                largeCoeffs[i]++;
            }


            // The check at the end of each pass sets stabFailed and returns at the end of the
            // eleventh pass, even if that pass brought a within limits.
            int triesLeft = 10;
            while (largeCoeffs.Length != 0 || largePoles.Length != 0)
            {
                stabWasNeeded = true;
                if (largePoles.Length != 0)
                {
                    // Each offending root is scaled to radius poleGoal·poleStabMax with its angle
                    // kept; conjugate roots have equal magnitude, so both members of a pair are
                    // scaled together.
                    poles[largePoles] *= poleGoal * poleStabMax / Matlab.abs(poles[largePoles]);
                    // Real() drops the imaginary parts left after rebuilding the polynomial from
                    // complex roots.
                    a = Matlab.poly(poles).Real();
                    // When ia is set, a is rebuilt to length order+1 with a leading 1.
                    if (ia.size != 0)
                    {
                        va = a[slice.init(1, order, 1)];
                        a = new Vector(order + 1);
                        a[0] = 1;
                        a[slice.init(1, order, 1)] = va[slice.init(0, order, 1)];
                    }
                    poles = Matlab.roots(a);
                    largePoles = Matlab.find(Matlab.abs(poles) > poleStabMax);
                    if (largePoles.Length != 0)
                    {
                        _log.Write("Warning",
                            string.Format(CultureInfo.InvariantCulture,Resources.SomethingMayHaveReintroducedInstability,
                                Matlab.max(Matlab.abs(poles)).ToString(CultureInfo.InvariantCulture)));
                    }

                    // Moving the roots changes every coefficient, so the coefficient test is run
                    // again.
                    largeCoeffs = Matlab.find((Matlab.abs(a[slice.init(1, a.Length - 1, 1)])) > absValMax);
                    for (int i = 0; i < largeCoeffs.Length; i++)
                    {
                        largeCoeffs[i]++;
                    }
                }

                if (largeCoeffs.Length != 0)
                {
                    // Each offending coefficient becomes ±valGoal with its sign kept; the roots
                    // are then recomputed because clipping can push them out again.
                    a[largeCoeffs] = valGoal * Matlab.sign(a[largeCoeffs]);
                    poles = Matlab.roots(a);
                    largePoles = Matlab.find(Matlab.abs(poles) > poleStabMax);
                    largeCoeffs =
                        Matlab.find((Matlab.abs(a[slice.init(1, a.Length - 1, 1)])) > absValMax);
                    for (int i = 0; i < largeCoeffs.Length; i++)
                    {
                        largeCoeffs[i]++;
                    }
                }
                if (triesLeft < 1)
                {
                    stabFailed = true;
                    return;
                }
                triesLeft--;
            }

        }

    }
}
