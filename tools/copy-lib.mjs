// Copies the browser files that the pages load from node_modules into the git-ignored src/wwwroot/lib/
// (served as _content/JalveTec.RxComponents/lib/...). Runs after `npm install` / `npm ci`.
import { cpSync, mkdirSync } from 'node:fs';
import { dirname, join } from 'node:path';

const files = {
  'bootstrap/dist/css/bootstrap.min.css': 'bootstrap/bootstrap.min.css',
  'bootstrap/dist/js/bootstrap.bundle.min.js': 'bootstrap/bootstrap.bundle.min.js',
  'jquery/dist/jquery.min.js': 'jquery/jquery.min.js',
  'select2/dist/js/select2.min.js': 'select2/select2.min.js',
  'select2/dist/css/select2.min.css': 'select2/select2.min.css',
  'apexcharts/dist/apexcharts.min.js': 'apexcharts/apexcharts.min.js',
  'apexcharts/dist/apexcharts.css': 'apexcharts/apexcharts.css',
  'flatpickr/dist/flatpickr.min.js': 'flatpickr/flatpickr.min.js',
  'flatpickr/dist/flatpickr.min.css': 'flatpickr/flatpickr.min.css',
  'flatpickr/dist/l10n/ko.js': 'flatpickr/ko.js',
  '@yaireo/tagify/dist/tagify.js': 'tagify/tagify.js',
  '@yaireo/tagify/dist/tagify.css': 'tagify/tagify.css',
  'sweetalert2/dist/sweetalert2.all.min.js': 'sweetalert2/sweetalert2.all.min.js',
  'vis-timeline/standalone/umd/vis-timeline-graph2d.min.js': 'vis-timeline/vis-timeline-graph2d.min.js',
  'vis-timeline/styles/vis-timeline-graph2d.min.css': 'vis-timeline/vis-timeline-graph2d.min.css',
  'fullcalendar/index.global.min.js': 'fullcalendar/6.1.15/index.global.min.js',
  'viewerjs/dist/viewer.min.js': 'viewerjs/viewer.min.js',
  'viewerjs/dist/viewer.min.css': 'viewerjs/viewer.min.css',
  '@fortawesome/fontawesome-free/css/all.min.css': 'fontawesome/css/all.min.css',
  '@fortawesome/fontawesome-free/webfonts': 'fontawesome/webfonts',
  'bootstrap-icons/font/bootstrap-icons.min.css': 'bootstrap-icons/bootstrap-icons.min.css',
  'bootstrap-icons/font/fonts': 'bootstrap-icons/fonts',
};

const root = join(dirname(new URL(import.meta.url).pathname), '..');
for (const [from, to] of Object.entries(files)) {
  const target = join(root, 'src/wwwroot/lib', to);
  mkdirSync(dirname(target), { recursive: true });
  cpSync(join(root, 'node_modules', from), target, { recursive: true });
}
