#!/usr/bin/env python3
# Stand-in for the maker's PyReader analytics service: the Python HTTP service that the BRITELIX API's
# calculation evaluators (003 CalculationEvaluators) POST to at CalculationApiAddress + route.
# Written from the callers: requests are RequestPayload/RequestParams/DataSet/DataElement (camelCase, enums
# by EnumMember), answers are Basic_BlankArithmeticResponseFromPyReader, StatisticalAnalysisResultDto,
# LinearRegressionResponseFromPyReader, Cubic4PL5PLResponseFromPyReader, errors as ErrorDetails/Error
# with the codes of PyReaderErrorCodes. Every answer is computed from the request (numpy/scipy).
# Start: python3 stubs/pyreader/pyreader.py [--port 5005]   (or PYREADER_PORT=5005), listens on 127.0.0.1.
import argparse
import json
import math
import os
import sys
import warnings
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

import numpy as np
from scipy.interpolate import CubicSpline
from scipy.optimize import curve_fit

warnings.filterwarnings("ignore")


class PyReaderError(Exception):
    def __init__(self, code, message, rpccode=-32602, status=400):
        super().__init__(message)
        self.code, self.message, self.rpccode, self.status = "pyReader_" + code, message, rpccode, status


# ---------- request reading ----------
def field(d, *names):
    if not isinstance(d, dict):
        return None
    for n in names:
        if n in d:
            return d[n]
    low = {k.lower(): v for k, v in d.items()}
    for n in names:
        if n.lower() in low:
            return low[n.lower()]
    return None


def num(v):
    if isinstance(v, bool) or v is None:
        return None
    try:
        f = float(v)  # numbers, and strings like "1.5"; "undefined" -> None
    except (TypeError, ValueError):
        return None
    return f if math.isfinite(f) else None


def data_sets(params):
    return [(str(field(s, "id")), field(s, "data")) for s in (field(params, "data_sets", "dataSets") or [])]


def is_elements(data):
    return isinstance(data, list) and all(isinstance(e, dict) for e in data)


def elements(data):
    if not is_elements(data):
        return []
    return [{"identifier": field(e, "identifier") or "", "coordinates": field(e, "coordinates") or "",
             "wellX": field(e, "wellX") or 0, "wellY": field(e, "wellY") or 0,
             "x": [num(v) for v in (field(e, "x") or [])], "y": [num(v) for v in (field(e, "y") or [])]}
            for e in data]


def scalar(data):
    if isinstance(data, list):
        return num(data[0]) if data else None
    return num(data)


def first(values):
    return values[0] if values else None


def clean(o):
    if isinstance(o, dict):
        return {k: clean(v) for k, v in o.items()}
    if isinstance(o, (list, tuple, np.ndarray)):
        return [clean(v) for v in o]
    if isinstance(o, (float, np.floating, np.integer)) and not isinstance(o, bool):
        f = float(o)
        return f if math.isfinite(f) else None
    return o


# ---------- statistics ----------
def sd(v):
    return float(np.std(v, ddof=1)) if len(v) >= 2 else None


def cv(v):
    s, m = sd(v), (float(np.mean(v)) if v else None)
    return s / m * 100.0 if s is not None and m else None


STATS = {"mean": lambda v: float(np.mean(v)), "median": lambda v: float(np.median(v)), "std": sd, "cv": cv,
         "sum": lambda v: float(np.sum(v)), "min": lambda v: float(np.min(v)), "max": lambda v: float(np.max(v))}


def statistics(params, method):
    wanted = [m for m in (field(params, "metrics") or []) if m in STATS] or list(STATS)
    sets = data_sets(params)
    if not sets:
        raise PyReaderError("invalidData", "No data sets to analyse.")
    groups = []
    for sid, data in sets:
        els = elements(data)
        if method == "kinetic_statistics":
            groups += [(e["coordinates"] or e["identifier"], [v for v in e["y"] if v is not None]) for e in els]
        else:
            groups.append((sid, [v for e in els for v in e["y"] if v is not None]))
    metrics = []
    for label, values in groups:
        m = {"label": label}
        for key in STATS:
            m[key] = STATS[key](values) if key in wanted and values else None
        metrics.append(m)
    return {"metrics": metrics}


# ---------- arithmetic ----------
OPS = {"+": lambda a, b: a + b, "-": lambda a, b: a - b, "*": lambda a, b: a * b,
       "/": lambda a, b: a / b if b != 0 else None}


def combine(u, v, op):
    if len(u) != len(v) and 1 not in (len(u), len(v)):
        raise PyReaderError("listLengthDifferent", f"Lists of different lengths ({len(u)} and {len(v)}).")
    n = max(len(u), len(v))
    u, v = (u * n if len(u) == 1 else u), (v * n if len(v) == 1 else v)
    return [None if a is None or b is None else OPS[op](a, b) for a, b in zip(u, v)]


def out_element(e, y, x=None):
    return {"identifier": e["identifier"], "coordinates": e["coordinates"], "wellX": e["wellX"],
            "wellY": e["wellY"], "x": x if x is not None else e["x"], "y": y}


def basic_calculation(params):
    op = field(params, "operator")
    if op not in OPS:
        raise PyReaderError("invalidOperator", f"Invalid operator '{op}'. Expected one of + - * /.")
    sets = dict(data_sets(params))
    if "x" not in sets or "y" not in sets:
        raise PyReaderError("invalidData", "Both operands x and y are required.")
    x, y = sets["x"], sets["y"]
    if not is_elements(x) and not is_elements(y):
        a, b = scalar(x), scalar(y)
        if a is None or b is None:
            raise PyReaderError("invalidData", "Operand is not a number.")
        if op == "/" and b == 0:
            raise PyReaderError("divisionByZero", "Division by zero.")
        return [OPS[op](a, b)]
    if is_elements(x) and is_elements(y):
        seen, ys = {}, {}
        for f in elements(y):
            ys.setdefault(f["coordinates"], []).append(f)
        out = []
        for e in elements(x):  # pair the k-th element of a well in x with the k-th of that well in y
            k = seen[e["coordinates"]] = seen.get(e["coordinates"], -1) + 1
            partners = ys.get(e["coordinates"], [])
            if k < len(partners):
                f = partners[k]
                out.append(out_element(e, combine(e["y"], f["y"], op), e["x"] or f["x"]))
        return out
    if is_elements(x):
        b = scalar(y)
        if b is None:
            raise PyReaderError("invalidData", "Operand y is not a number.")
        if op == "/" and b == 0:
            raise PyReaderError("divisionByZero", "Division by zero.")
        return [out_element(e, combine(e["y"], [b], op)) for e in elements(x)]
    a = scalar(x)
    if a is None:
        raise PyReaderError("invalidData", "Operand x is not a number.")
    return [out_element(f, combine([a], f["y"], op)) for f in elements(y)]


def blank_correction(params):
    sets = dict(data_sets(params))
    if not is_elements(sets.get("input_data")):
        raise PyReaderError("invalidData", "No input data.")
    blanks = elements(sets.get("blank_values"))
    values = [v for e in blanks for v in e["y"] if v is not None]
    if not values:
        raise PyReaderError("blankValuesEmpty", "No valid blank values.")
    overall = float(np.mean(values))

    def blank_at(i):  # position-wise blank mean for kinetic series, else the overall mean
        at = [e["y"][i] for e in blanks if i < len(e["y"]) and e["y"][i] is not None]
        return float(np.mean(at)) if at else overall

    return [out_element(e, [None if v is None else v - blank_at(i) for i, v in enumerate(e["y"])])
            for e in elements(sets["input_data"])]


# ---------- standard curves ----------
def fit_linear(X, Y, W, forced):
    if len(X) < 2 or (np.ptp(X) == 0 if not forced else not np.any(X)):
        raise PyReaderError("insufficientDataPoints", "Linear regression needs at least 2 standards at different concentrations.")
    A = X[:, None] if forced else np.column_stack([X, np.ones_like(X)])
    sw = np.sqrt(W)
    coef = np.linalg.lstsq(A * sw[:, None], Y * sw, rcond=None)[0]
    a, b = float(coef[0]), (0.0 if forced else float(coef[1]))
    if a == 0:
        raise PyReaderError("modelCalculationError", "Slope is zero; concentrations cannot be predicted.", -32603, 422)
    return (lambda x: a * x + b), (lambda y: (y - b) / a), (1 if forced else 2), {"a": a, "b": b}, None


def fit_cubic(X, Y, W, forced):
    ux = np.unique(X)
    if len(ux) < 3:
        raise PyReaderError("insufficientDataPoints", "Cubic spline needs standards at 3 or more concentrations.")
    ym = np.array([Y[X == v].mean() for v in ux])
    cs = CubicSpline(ux, ym, bc_type="natural")

    def inverse(y):
        roots = [r for r in np.real(cs.solve(y, extrapolate=False)) if ux[0] <= r <= ux[-1]]
        return float(roots[0]) if roots else None

    coefficients = [{"identifier": f"{ux[i]:g}-{ux[i + 1]:g}", "a": cs.c[3, i], "b": cs.c[2, i], "c": cs.c[1, i],
                     "d": cs.c[0, i]} for i in range(len(ux) - 1)]
    return (lambda x: float(cs(x))), inverse, len(ux), None, coefficients


def f4(x, a, b, c, d):
    return d + (a - d) / (1.0 + (x / c) ** b)


def f5(x, a, b, c, d, g):
    return d + (a - d) / (1.0 + (x / c) ** b) ** g


def fit_logistic(X, Y, W, five):
    k = 5 if five else 4
    if len(np.unique(X)) < k or np.any(X < 0):
        raise PyReaderError("insufficientDataPoints", f"{k}PL needs standards at {k} or more non-negative concentrations.")
    pos = X[X > 0]
    p0 = [float(Y[np.argmin(X)]), 1.0, float(np.exp(np.mean(np.log(pos)))) if len(pos) else 1.0, float(Y[np.argmax(X)])]
    lo, hi = [-np.inf, 1e-6, 1e-12, -np.inf], [np.inf, 50.0, np.inf, np.inf]
    sigma = 1.0 / np.sqrt(W / W.max())
    try:
        with np.errstate(all="ignore"):
            p, _ = curve_fit(f4, X, Y, p0=p0, sigma=sigma, bounds=(lo, hi), maxfev=20000)
            if five:
                p, _ = curve_fit(f5, X, Y, p0=list(p) + [1.0], sigma=sigma, bounds=(lo + [1e-3], hi + [50.0]), maxfev=20000)
    except (RuntimeError, ValueError) as ex:
        raise PyReaderError("modelCalculationError", f"{k}PL fit failed: {ex}", -32603, 422)
    a, b, c, d = (float(v) for v in p[:4])
    g = float(p[4]) if five else 1.0

    def inverse(y):
        if y == d:
            return None
        r = (a - d) / (y - d)
        s = r ** (1.0 / g) - 1.0 if r > 0 else -1.0
        return c * s ** (1.0 / b) if s > 0 else None

    model = (lambda x: float(f5(x, a, b, c, d, g))) if five else (lambda x: float(f4(x, a, b, c, d)))
    func = {"a": a, "b": b, "c": c, "d": d, "g": g if five else None}
    return model, inverse, k, func, [float(v) for v in p]


FITS = {"linear_regression": lambda X, Y, W, f: fit_linear(X, Y, W, f),
        "cubic_spline": fit_cubic,
        "fourpl_calculation": lambda X, Y, W, f: fit_logistic(X, Y, W, False),
        "fivepl_calculation": lambda X, Y, W, f: fit_logistic(X, Y, W, True)}


def standard_curve(route, payload, params):
    sets = dict(data_sets(params))
    standards, blanks, inputs = (elements(sets.get(n)) for n in ("standard_values", "blank_values", "input_data"))
    points = [(first(e["x"]), first(e["y"]), e["identifier"]) for e in standards]
    points = [p for p in points if p[0] is not None and p[1] is not None]
    if not points:
        raise PyReaderError("noStandardsData", "No standards with concentration and value.")
    blank_values = [v for v in (first(e["y"]) for e in blanks) if v is not None]
    blank_mean = float(np.mean(blank_values)) if blank_values else 0.0
    X = np.array([p[0] for p in points], float)
    Y = np.array([p[1] for p in points], float) - blank_mean
    ids = [p[2] for p in points]
    weighted = bool(field(params, "weighted"))  # inverse square of the replicate mean (1/y^2)
    inverse_weighted = bool(field(params, "inverse_weighted", "inverseWeighted"))  # 1/y
    forced = bool(field(params, "forced_to_zero", "forcedToZero"))
    W = np.ones_like(Y)
    if weighted or inverse_weighted:
        means = np.array([abs(np.mean([y for y, j in zip(Y, ids) if j == i])) for i in ids])
        if np.any(means == 0):
            raise PyReaderError("divisionByZero", "Weighting by a standard whose mean response is zero.")
        W = 1.0 / means ** (2 if weighted else 1)
    model, inverse, k, func, coefficients = FITS[route](X, Y, W, forced)

    fitted = np.array([model(x) for x in X])
    n, rss = len(Y), float(np.sum((Y - fitted) ** 2))
    tss = float(np.sum((Y - Y.mean()) ** 2))
    r2 = 1.0 - rss / tss if tss > 0 else None
    metrics = {"RSS": rss, "R_Squared": r2,
               "Adjusted_R_Squared": 1.0 - (1.0 - r2) * (n - 1) / (n - k) if r2 is not None and n > k else None}
    linear = route == "linear_regression"
    if linear:
        metrics["LLD"] = inverse(3.0 * sd(blank_values)) if len(blank_values) >= 2 else None
    else:
        metrics.update({"MSE": rss / n, "SS_Total": tss, "SYX": math.sqrt(rss / (n - k)) if n > k else None})

    lo, hi = float(X.min()), float(X.max())
    xs = np.geomspace(lo, hi, 100) if route in ("fourpl_calculation", "fivepl_calculation") and lo > 0 else np.linspace(lo, hi, 100)
    curve = [{"x_coordinate": x, "y_coordinate": model(x)} for x in xs]

    groups = {}
    for e in (inputs or standards + blanks):
        groups.setdefault(e["identifier"], []).append(e)
    details = []
    for ident, els in groups.items():
        xv, yv = [first(e["x"]) for e in els], [first(e["y"]) for e in els]
        yc = [None if y is None else y - blank_mean for y in yv]
        xp = [None if y is None else inverse(y) for y in yc]
        d = {"identifier": ident, "coordinates": [e["coordinates"] for e in els],
             "x_predicted": xp, "x_difference": [x - p if x is not None and p is not None else None for x, p in zip(xv, xp)],
             "cv": cv([y for y in yv if y is not None]), "curve_y": [None if x is None else model(x) for x in xv]}
        if linear:
            d.update({"x_values": xv, "y_values": yv})
        else:
            ycv = [y for y in yc if y is not None]
            d.update({"x": xv, "y": yv, "y_corrected": yc, "y_corrected_mean": float(np.mean(ycv)) if ycv else None})
        details.append(d)

    result = {"method": field(payload, "method") or route, "function": func, "metrics": metrics,
              "Curve_Data_Points": curve, "Additional_Table_Details": details}
    if not linear:
        result["coefficients"] = coefficients
    return result


# ---------- HTTP ----------
def handle(route, payload):
    params = field(payload, "params")
    if not isinstance(params, dict):
        raise PyReaderError("invalidData", "Missing params.")
    if route == "basic_calculation":
        return {"id": str(field(payload, "id")), "data": basic_calculation(params)}
    if route == "blank_correction":
        return {"id": str(field(payload, "id")), "data": blank_correction(params)}
    if route == "statistics":
        return statistics(params, field(payload, "method"))
    if route in FITS:
        return standard_curve(route, payload, params)
    raise PyReaderError("incorrectModel", f"Unknown route '{route}'.", -32601, 404)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keep-alive: the API's shared HttpClient reuses connections for its parallel requests

    def do_POST(self):
        route = self.path.split("?")[0].rstrip("/").rsplit("/", 1)[-1]
        request_id = None
        try:
            payload = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"null")
            request_id = field(payload, "id")
            status, body = 200, {"id": request_id, "result": handle(route, payload)}
        except PyReaderError as ex:
            status, body = ex.status, {"id": request_id, "error": {"code": ex.code, "message": ex.message, "rpccode": ex.rpccode}}
        except Exception as ex:  # malformed input
            status, body = 400, {"id": request_id, "error": {"code": "pyReader_invalidData", "message": str(ex), "rpccode": -32600}}
        data = json.dumps(clean(body), allow_nan=False).encode()  # default separators: '"error": {"code":' as the API looks for
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="PyReader stand-in")
    parser.add_argument("--port", type=int, default=int(os.environ.get("PYREADER_PORT", "5005")))
    parser.add_argument("--host", default=os.environ.get("PYREADER_HOST", "127.0.0.1"))
    args = parser.parse_args()
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print(f"PyReader stand-in listening on http://{args.host}:{args.port}/", file=sys.stderr, flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
